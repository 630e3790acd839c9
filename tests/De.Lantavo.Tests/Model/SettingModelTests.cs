using System.Collections.Generic;
using De.DorraRo;
using De.DorraRo.Model;
using Xunit;

namespace De.Lantavo.Tests.Model
{
    /// <summary>
    /// The system setting: a setting read from file or sent by a client is merged into the one the server holds.
    /// </summary>
    public class SettingModelTests
    {
        [Fact]
        public void MergeTakesValuesOverIntoTheHeldPartsSoSubscribersStayAttached()
        {
            var held = new LantavoSystemSetting();
            var historyQueue = held.HistoryQueueSetting;
            var changed = new List<string>();
            historyQueue.PropertyChanged += (s, e) => changed.Add(e.PropertyName);
            var incoming = new LantavoSystemSetting { UseTransportSecurity = true };
            incoming.HistoryQueueSetting.SecureFileShredding = true;
            incoming.TouchClientSetting.DefaultLanguage = "de-DE";
            incoming.SmtpSetting = null;
            held.SmtpSetting.ServerName = "mail.local";

            held.Merge(incoming);

            Assert.Same(historyQueue, held.HistoryQueueSetting);
            Assert.True(held.HistoryQueueSetting.SecureFileShredding);
            Assert.Equal(new[] { "SecureFileShredding" }, changed);
            Assert.Equal("de-DE", held.TouchClientSetting.DefaultLanguage);
            Assert.True(held.UseTransportSecurity);
            Assert.Equal("mail.local", held.SmtpSetting.ServerName);
        }

        [Fact]
        public void NetworkSettingMergeTellsWhetherAValueChanged()
        {
            var held = new LantavoNetworkSetting { IpAddress = "10.0.0.2", HostName = "host" };

            Assert.True(held.Merge(new LantavoNetworkSetting { IpAddress = "10.0.0.3", HostName = "host" }));
            Assert.Equal("10.0.0.3", held.IpAddress);
            Assert.False(held.Merge(new LantavoNetworkSetting { IpAddress = "10.0.0.3", HostName = "host" }));
        }

        [Fact]
        public void SmtpSettingIsValidOnlyWithServerPortAndSender()
        {
            var setting = new LantavoSmtpSetting { ServerName = "localhost", SenderName = "server@local" };
            Assert.True(setting.Valid());

            setting.PortNumber = 0;
            Assert.False(setting.Valid());
            Assert.False(new LantavoSmtpSetting { ServerName = "localhost" }.Valid());
        }
    }
}
