/*
 * Extends the preset manager for image entries with path resolution, adding entries by absolute
 * file name, and a lookup that gives width and height in millimeters and a relative path through
 * out parameters.
 */
using De.DorraRo.Model;

namespace De.Lantavo.Server
{
    public interface ILantavoImagePresetManager : ILantavoPresetManager<LantavoImageEntry>
    {
        bool GetSystemImageInfo(string imageFileName, out double widthMillimeter, out double heightMillimeter, out string relativeImagePath);

        string ResolveImagePath(string imageSubpathName);

        string CombinePathWithFileName(string fileNamePath);

        bool AddImageEntry(string absoluteFileName);
    }
}
