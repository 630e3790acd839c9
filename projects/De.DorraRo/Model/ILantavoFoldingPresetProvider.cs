namespace De.DorraRo.Model
{
    /// <summary>
    /// Gives the folding presets.
    /// </summary>
    public interface ILantavoFoldingPresetProvider : ILantavoListEntryProvider<LantavoFoldingPreset>
    {
    }
}
