using System.Linq;
using De.DorraRo;
using De.DorraRo.Model;
using De.Lantavo.Server;
using Xunit;

namespace De.Lantavo.Tests.Server
{
    /// <summary>
    /// Media tags added or switched off through the tag manager are read back by a new tag manager.
    /// </summary>
    public class PresetsTagTests
    {
        [Fact]
        public void AddedAndDeactivatedMediaTagsAreReadBackByANewManager()
        {
            using (var context = new PresetsServerContext())
            {
                var manager = new LantavoTagManager(context.SessionManager, context.SettingManager);
                manager.Initialize();
                Assert.Equal(13, manager.MediaTags.Count);
                Assert.Equal(9, manager.PrintModeTags.Count);

                var bond = new LantavoTag();
                bond.CopyContentFrom(manager.MediaTags.Single(t => t.Id == 1));
                bond.IsActive = false;
                manager.AddUpdateMediaTags(new[] { bond, new LantavoTag { DisplayName = "Canvas", IsActive = true, TagType = LantavoTagType.User } });
                Assert.Contains(LantavoChanges.LantavoTagMedia, context.AnnouncedChanges);
                manager.Dispose();

                var restarted = new LantavoTagManager(context.SessionManager, context.SettingManager);
                restarted.Initialize();
                Assert.Equal(14, restarted.MediaTags.Count);
                Assert.False(restarted.MediaTags.Single(t => t.Id == 1).IsActive);
                Assert.True(restarted.MediaTags.Single(t => t.DisplayName == "Canvas").IsActive);
                Assert.Equal(9, restarted.PrintModeTags.Count);
                restarted.Dispose();
            }
        }
    }
}
