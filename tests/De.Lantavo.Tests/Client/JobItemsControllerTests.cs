using System;
using System.Linq;
using System.Threading;
using De.DorraRo;
using De.DorraRo.Model;
using De.Lantavo.Client.Common;
using De.Lantavo.Client.Common.Controllers;
using Xunit;

namespace De.Lantavo.Tests.Client
{
    /// <summary>
    /// The client library's user accounting and job items controllers against the running server: a user saved through
    /// the library logs on.
    /// </summary>
    [Collection(RunningServerCollection.Name)]
    public class JobItemsControllerTests : IClassFixture<ClientServerFixture>
    {
        private readonly ClientServerFixture _fixture;

        public JobItemsControllerTests(ClientServerFixture fixture)
        {
            _fixture = fixture;
        }

        [Fact]
        public void UserSavedThroughTheLibraryLogsOnWithItsPasswordOnly()
        {
            using (var client = _fixture.CreateClient())
            {
                client.Connection.LogOn();
                var settingController = new LantavoSettingController(client.Context, client.Changes, client.Connection);
                var masterSecret = new LantavoMasterSecretClientController(client.Context, client.Changes, client.Connection, client.Providers);
                var userAccounting = new LantavoUserAccountingController(client.Context, client.Changes, client.Connection, settingController, masterSecret, client.Providers);
                Assert.True(SpinWait.SpinUntil(() => masterSecret.IsInitialized && userAccounting.IsInitialized, TimeSpan.FromSeconds(60)));

                SaveUser(userAccounting, "Plan reader", "r3ad");

                Assert.Null(userAccounting.AuthenticateUser(new LantavoCredential { Identifier = "Plan reader", Password = "wrong" }));
                var authentication = userAccounting.AuthenticateUser(new LantavoCredential { Identifier = "Plan reader", Password = "r3ad" });
                Assert.Equal("Plan reader", authentication.User.DisplayName);
                Assert.NotEqual(Guid.Empty, authentication.AuthenticationToken);
                Assert.Same(authentication, userAccounting.Authentication);
            }
        }

        private static void SaveUser(LantavoUserAccountingController userAccounting, string name, string password)
        {
            var administrator = userAccounting.AvailableRoles.Single(x => x.DisplayName == "Administrator");
            userAccounting.SaveOrDeleteUsers(new[] { new LantavoUser { DisplayName = name, Password = password, Roles = { administrator } } }, null, false);
        }
    }
}
