using System;
using System.IO;
using De.DorraRo;
using De.Lantavo.Server;
using Xunit;

namespace De.Lantavo.Tests.Server
{
    /// <summary>
    /// The licence of the server has no source: a key code is kept, and the licence still refuses.
    /// </summary>
    public class LicenseManagerTests
    {
        [Fact]
        public void KeyCodeIsKeptAndTheLicenceStillRefuses()
        {
            var directory = Path.Combine(Path.GetTempPath(), "lantavo-licence-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(directory);
            try
            {
                var serverSetting = new LantavoServerSetting { DatabaseDirectory = directory };
                var settingManager = MailboxServerContext.Answer<ILantavoSettingManager>(call => call.MethodName == "get_ServerSetting" ? serverSetting : null);
                var licenseManager = new LantavoLicenseManager(settingManager);
                var changes = 0;
                licenseManager.LicenseChanged += (sender, e) => changes++;

                licenseManager.UpdateLicense("ABCD-EFGH-IJKL");

                Assert.Equal(1, changes);
                Assert.False(licenseManager.IsValidLicense);
                Assert.False(licenseManager.IsActivated());
                Assert.False(licenseManager.IsFeatureLicensed(20));
                Assert.False(licenseManager.IsFeatureLicensed(0));
                Assert.Equal("ABCD-EFGH-IJKL", File.ReadAllText(Path.Combine(directory, "keycode.txt")));
            }
            finally
            {
                Directory.Delete(directory, true);
            }
        }
    }
}
