/*
 * Manages the page size group presets stored in page_size_groups.xml by building on the generic
 * preset sub-manager, which receives the directory and the shared lock. It fills the system list
 * with a fixed set of built-in groups. InitSystemList depends on the base having created
 * SystemUserList first.
 */
using System;
using System.Threading;
using De.DorraRo;
using De.DorraRo.Model;

namespace De.Lantavo.Server
{
    public class LantavoPageSizeGroupSubManager : LantavoPresetSubManager<LantavoPageSizeGroup>
    {
        [LantavoTraceEntryExit]
        public LantavoPageSizeGroupSubManager(string databaseDirectory, ReaderWriterLockSlim readerWriterLock)
            : base(databaseDirectory, "page_size_groups.xml", true, readerWriterLock, true)
        {
        }

        protected override void InitSystemList()
        {
            // Calling this before the base has created SystemUserList throws instead of seeding
            // nothing.
            if (SystemUserList == null)
            {
                throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat("{0} not yet created", "SystemUserList"));
            }

            // Id 1 is the only built-in group created inactive; ids 2 to 12 are all active, and
            // every entry is tagged as System.
            SystemUserList.AddListEntry(new LantavoPageSizeGroup { Id = 1, DisplayName = "Unknown", MainGroupId = 1, IsActive = false, TagType = LantavoTagType.System });

            // Several groups share one MainGroupId: ids 2 to 5 use 3, ids 6 and 7 use 4, and ids 9
            // to 11 use 6.
            SystemUserList.AddListEntry(new LantavoPageSizeGroup { Id = 2, DisplayName = "ISO A", MainGroupId = 3, IsActive = true, TagType = LantavoTagType.System });
            SystemUserList.AddListEntry(new LantavoPageSizeGroup { Id = 3, DisplayName = "ISO B", MainGroupId = 3, IsActive = true, TagType = LantavoTagType.System });
            SystemUserList.AddListEntry(new LantavoPageSizeGroup { Id = 4, DisplayName = "ISO C", MainGroupId = 3, IsActive = true, TagType = LantavoTagType.System });
            SystemUserList.AddListEntry(new LantavoPageSizeGroup { Id = 5, DisplayName = "ISO D", MainGroupId = 3, IsActive = true, TagType = LantavoTagType.System });

            SystemUserList.AddListEntry(new LantavoPageSizeGroup { Id = 6, DisplayName = "ANSI", MainGroupId = 4, IsActive = true, TagType = LantavoTagType.System });
            SystemUserList.AddListEntry(new LantavoPageSizeGroup { Id = 7, DisplayName = "Arch.", MainGroupId = 4, IsActive = true, TagType = LantavoTagType.System });

            SystemUserList.AddListEntry(new LantavoPageSizeGroup { Id = 8, DisplayName = "CHN A", MainGroupId = 5, IsActive = true, TagType = LantavoTagType.System });

            SystemUserList.AddListEntry(new LantavoPageSizeGroup { Id = 9, DisplayName = "JIS A", MainGroupId = 6, IsActive = true, TagType = LantavoTagType.System });
            SystemUserList.AddListEntry(new LantavoPageSizeGroup { Id = 10, DisplayName = "JIS B", MainGroupId = 6, IsActive = true, TagType = LantavoTagType.System });
            SystemUserList.AddListEntry(new LantavoPageSizeGroup { Id = 11, DisplayName = "JIS C", MainGroupId = 6, IsActive = true, TagType = LantavoTagType.System });

            // Id 12 is the highest built-in id and the only one with MainGroupId 7; the order of
            // these calls sets the order in which entries are added.
            SystemUserList.AddListEntry(new LantavoPageSizeGroup { Id = 12, DisplayName = "Microsoft Forms", MainGroupId = 7, IsActive = true, TagType = LantavoTagType.System });
        }
    }
}
