using System;
using System.Linq;
using De.DorraRo;
using De.DorraRo.Model;
using De.Lantavo.Client.Common;
using Xunit;

namespace De.Lantavo.Tests.Client
{
    /// <summary>
    /// The client library connects to the running server over net.tcp and logs on.
    /// </summary>
    [Collection(RunningServerCollection.Name)]
    public class ClientConnectionTests : IClassFixture<ClientServerFixture>
    {
        private readonly ClientServerFixture _fixture;

        public ClientConnectionTests(ClientServerFixture fixture)
        {
            _fixture = fixture;
        }

        [Fact]
        public void LogsOnOverNetTcpAndTheServerClaimsTheClientVersion()
        {
            using (var client = _fixture.CreateClient())
            {
                Assert.Equal(LantavoClientConnectionType.NetTcp, client.Setting.ActiveConnectionSetting.ClientConnectionType);

                var claims = client.Connection.LogOn()?.ToList();

                Assert.True(client.Connection.IsLoggedOn);
                var versionClaim = claims.Single(x => x.ClaimType == LantavoClaim.VersionClaimType);
                Assert.Equal(client.Connection.ProgramVersion.ToString(), (string)versionClaim.Resource);
                Assert.Equal("net.tcp", client.Context.CommunicationChannel.RemoteAddress.Uri.Scheme);

                client.Connection.LogOff();
                Assert.False(client.Connection.IsLoggedOn);
            }
        }
    }
}
