namespace De.DorraRo.Model
{
    /// <summary>
    /// Gives the scan quality presets.
    /// </summary>
    public interface ILantavoScanQualityPresetProvider : ILantavoListEntryProvider<LantavoScanQualityPreset>
    {
    }
}
