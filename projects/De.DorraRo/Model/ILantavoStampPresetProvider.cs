namespace De.DorraRo.Model
{
    /// <summary>
    /// Gives the stamp presets and the full path of their images.
    /// </summary>
    public interface ILantavoStampPresetProvider : ILantavoListEntryProvider<LantavoStampPreset>
    {
        /// <summary>
        /// Turns a stored image subpath into a full path.
        /// </summary>
        string ResolveImagePath(string imageSubpathName);
    }
}
