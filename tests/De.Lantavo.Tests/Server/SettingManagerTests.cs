using De.DorraRo;
using De.DorraRo.Model;
using De.Lantavo.Server;
using Xunit;

namespace De.Lantavo.Tests.Server
{
    /// <summary>
    /// The setting manager applying a network setting sent by a client.
    /// </summary>
    public class SettingManagerTests
    {
        [Fact]
        public void StaticIpV6AddressWithoutADefaultGatewayIsApplied()
        {
            using (var manager = new LantavoSettingManager(MailboxServerContext.Answer<ILantavoSessionManager>(call => null), new LantavoProviders(), LantavoServerType.Online))
            {
                var setting = new LantavoNetworkSetting
                {
                    IsIpAddressObtainedAutomatically = true,
                    IsDnsServerObtainedAutomatically = true,
                    IpV6Address = "fd00::5",
                    IpV6SubnetPrefixLength = 64,
                    IpV6DefaultGateway = string.Empty,
                    IsIpV6DnsServerObtainedAutomatically = true
                };

                Assert.Equal(LantavoSystemSettingResult.Success, manager.SetNetworkSetting(setting));
            }
        }
    }
}
