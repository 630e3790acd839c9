/*
 * Declares resolving a font subpath to a path, combining a file name with a base path, and adding
 * font entries.
 */
namespace De.Lantavo.Server
{
    public interface ILantavoFontPresetManager
    {
        string ResolveFontPath(string fontSubpathName);

        string CombinePathWithFileName(string fileNamePath);

        bool AddFontEntry(string absoluteFileName);
    }
}
