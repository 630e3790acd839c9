using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using De.DorraRo;
using De.DorraRo.Model;
using De.Lantavo.Persistence;
using De.Lantavo.Server;
using Xunit;

namespace De.Lantavo.Tests.Server
{
    /// <summary>
    /// Presets added through a preset manager are written to the list files of the data directory
    /// and read back by the next start of the manager; a renamed image stays one entry of its file.
    /// </summary>
    public class PresetsTests
    {
        [Fact]
        public void AddedPresetAndDeactivatedSystemPresetAreReadBackByANewManager()
        {
            using (var context = new PresetsServerContext())
            {
                using (var manager = new LantavoHpglPresetManager(context.SessionManager, context.SettingManager))
                {
                    manager.Initialize();
                    var systemPreset = manager.Presets.Single();
                    Assert.Equal(LantavoTagType.System, systemPreset.TagType);

                    var userPreset = new LantavoHpglPreset { DisplayName = "Boards", IsActive = true };
                    userPreset.Setting.RasterDensity = 0.5;
                    var deactivated = new LantavoHpglPreset();
                    deactivated.CopyContentFrom(systemPreset);
                    deactivated.IsActive = false;
                    manager.AddUpdatePresets(new[] { userPreset, deactivated });

                    Assert.True(userPreset.Id > systemPreset.Id);
                    Assert.Equal(LantavoChanges.LantavoHpglPresetManager, Assert.Single(context.AnnouncedChanges));
                }

                var userFile = Path.Combine(context.DataDirectory, "user_hpgl_presets.xml");
                var header = XDocument.Load(userFile).Root.Elements().Single(e => e.Name.LocalName == "XmlHeader");
                Assert.Equal("3", header.Elements().Single(e => e.Name.LocalName == "XmlFile").Elements().Single(e => e.Name.LocalName == "Version").Value);
                Assert.True(File.Exists(Path.Combine(context.DataDirectory, "active_system_hpgl_presets.xml")));
                // The migration at server start finds the files at the current version.
                Assert.True(LantavoPresetXmlManagement.MigratePresetFiles(context.DataDirectory));

                using (var manager = new LantavoHpglPresetManager(context.SessionManager, context.SettingManager))
                {
                    manager.Initialize();
                    var presets = manager.Presets;
                    Assert.Equal(2, presets.Count);
                    Assert.False(presets.Single(p => p.TagType == LantavoTagType.System).IsActive);
                    var userPreset = presets.Single(p => p.DisplayName == "Boards");
                    Assert.True(userPreset.IsActive);
                    Assert.Equal(0.5, userPreset.Setting.RasterDensity);
                    Assert.Equal(userPreset, manager.FindActiveListEntryById(userPreset.Id));
                }
            }
        }

        [Fact]
        public void RenamedImageIsListedOnceByANewManager()
        {
            using (var context = new PresetsServerContext())
            {
                context.SettingManager.ServerSetting.ResourceDirectory = context.DataDirectory;
                using (var manager = new LantavoImagePresetManager(context.SessionManager, context.SettingManager))
                {
                    manager.Initialize();
                    var file = Path.Combine(context.DataDirectory, LantavoImagePresetManager.IMAGE_FOLDER, LantavoImagePresetManager.USER_SUBFOLDER, "logo.png");
                    using (var bitmap = new Bitmap(30, 20))
                    {
                        bitmap.Save(file, ImageFormat.Png);
                    }

                    Assert.True(manager.AddImageEntry(file));
                    manager.AddUpdatePresets(new[] { new LantavoImageEntry(manager.Presets.Single()) { DisplayName = "Company logo" } });
                }

                using (var manager = new LantavoImagePresetManager(context.SessionManager, context.SettingManager))
                {
                    manager.Initialize();
                    Assert.Equal("Company logo", manager.Presets.Single(p => p.IsVisible).DisplayName);
                }
            }
        }
    }
}
