using System.Linq;
using De.DorraRo;
using De.DorraRo.Model;
using De.Lantavo.Server;
using Xunit;

namespace De.Lantavo.Tests.Server
{
    /// <summary>
    /// A page size added through the page size manager joins its group and is read back by a new
    /// manager from the page size files of the data directory, and so are a page size and group changed.
    /// </summary>
    public class PresetsPageSizeTests
    {
        [Fact]
        public void AddedPageSizeIsReadBackByANewManager()
        {
            using (var context = new PresetsServerContext())
            {
                int builtInCount;
                var manager = new LantavoPageSizeManager(context.SessionManager, context.SettingManager, new LantavoProviders());
                manager.Initialize();
                builtInCount = manager.PageSizeHelperList.Count;
                var isoA0 = manager.PageSizeHelperList.Single(p => p.DisplayName == "ISO A0 841x1189");

                var poster = new LantavoPageSizeHelper { DisplayName = "Poster 700x1000", Width = 700d, Height = 1000d, IsActive = true, PageSizeGroupHelper = isoA0.PageSizeGroupHelper };
                manager.AddUpdatePageSizeHelper(new[] { poster });

                Assert.True(poster.Id > 0);
                Assert.Contains(LantavoChanges.PageSizeHelperUpdate, context.AnnouncedChanges);

                var restarted = new LantavoPageSizeManager(context.SessionManager, context.SettingManager, new LantavoProviders());
                restarted.Initialize();
                Assert.Equal(builtInCount + 1, restarted.PageSizeHelperList.Count);
                var readBack = restarted.PageSizeHelperList.Single(p => p.DisplayName == "Poster 700x1000");
                Assert.Equal(poster.Id, readBack.Id);
                Assert.Equal(700d, readBack.Width);
                Assert.Equal(isoA0.GroupId, readBack.GroupId);
            }
        }

        [Fact]
        public void ChangedPageSizeAndGroupAreReadBackByANewManager()
        {
            using (var context = new PresetsServerContext())
            {
                var manager = new LantavoPageSizeManager(context.SessionManager, context.SettingManager, new LantavoProviders());
                manager.Initialize();
                var mainGroup = manager.PageSizeHelperList.Single(p => p.DisplayName == "ISO A0 841x1189").PageSizeGroupHelper.PageSizeMainGroup;
                var poster = new LantavoPageSizeHelper { DisplayName = "Poster 700x1000", Width = 700d, Height = 1000d, IsActive = true,
                    PageSizeGroupHelper = new LantavoPageSizeGroupHelper { DisplayName = "Posters", IsActive = true, PageSizeMainGroup = mainGroup } };
                manager.AddUpdatePageSizeHelper(new[] { poster });

                poster.Width = 500d;
                poster.PageSizeGroupHelper.DisplayName = "Large posters";
                manager.AddUpdatePageSizeHelper(new[] { poster });

                var restarted = new LantavoPageSizeManager(context.SessionManager, context.SettingManager, new LantavoProviders());
                restarted.Initialize();
                var readBack = restarted.PageSizeHelperList.Single(p => p.Id == poster.Id);
                Assert.Equal(500d, readBack.Width);
                Assert.Equal("Large posters", readBack.PageSizeGroupHelper.DisplayName);
            }
        }
    }
}
