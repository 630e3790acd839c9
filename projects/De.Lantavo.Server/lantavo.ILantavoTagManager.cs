/*
 * Contract for two read-only tag lists, media tags and print-mode tags, each changed by its own
 * batch add-or-update method, plus an Initialize step.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using De.DorraRo.Model;

namespace De.Lantavo.Server
{
    public interface ILantavoTagManager
    {
        ReadOnlyCollection<LantavoTag> MediaTags { get; }
        ReadOnlyCollection<LantavoPrintModeTag> PrintModeTags { get;}
        void AddUpdateMediaTags(IEnumerable<LantavoTag> entriesToChange);
        void AddUpdatePrintModeTags(IEnumerable<LantavoPrintModeTag> entriesToChange);
        void Initialize();
    }
}
