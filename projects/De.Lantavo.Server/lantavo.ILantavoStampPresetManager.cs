/*
 * Stamp preset list contract that adds read-only placeholders and resolves an image subpath to a
 * path.
 */
using System.Collections.ObjectModel;
using De.DorraRo.Model;

namespace De.Lantavo.Server
{
    public interface ILantavoStampPresetManager : ILantavoPresetManager<LantavoStampPreset>
    {
        ReadOnlyCollection<LantavoPlaceholder> Placeholders { get; }
        string ResolveImagePath(string imageSubpathName);
    }
}
