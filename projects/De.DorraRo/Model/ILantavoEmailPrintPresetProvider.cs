namespace De.DorraRo.Model
{
    /// <summary>
    /// Gives the e-mail-print presets.
    /// </summary>
    public interface ILantavoEmailPrintPresetProvider : ILantavoListEntryProvider<LantavoEmailPrintPreset>
    {
    }
}
