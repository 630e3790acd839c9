namespace De.DorraRo.Model
{
    /// <summary>
    /// Gives the PostScript presets.
    /// </summary>
    public interface ILantavoPsPresetProvider : ILantavoListEntryProvider<LantavoPsPreset>
    {
    }
}
