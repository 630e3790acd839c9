namespace De.DorraRo.Model
{
    /// <summary>
    /// Gives the hot-folder presets.
    /// </summary>
    public interface ILantavoHotFolderPresetProvider : ILantavoListEntryProvider<LantavoHotFolderPreset>
    {
    }
}
