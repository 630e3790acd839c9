using System;
using System.IO;
using System.Linq;
using De.DorraRo;
using De.DorraRo.Model;
using De.Lantavo.Persistence;
using De.Lantavo.Server;
using De.Lantavo.Server.Logic;
using Xunit;

namespace De.Lantavo.Tests.Server
{
    /// <summary>
    /// The server's user accounting (with its domain part, which finds no domain here) on an accounting
    /// database in a temporary folder, with the licence and feature mapping of the server.
    /// </summary>
    [Collection(AccountingDatabaseCollection.Name)]
    public class UserAccountingTests : IDisposable
    {
        private readonly string _directory = Path.Combine(Path.GetTempPath(), "lantavo-users-" + Guid.NewGuid().ToString("N"));
        private readonly LantavoUserAccountingManager2 _manager;

        public UserAccountingTests()
        {
            Directory.CreateDirectory(_directory);
            LantavoDatabaseManagement.Initialize(LantavoServerType.Online);
            LantavoAccountingContext.SetConnectionString("Accounting", _directory);
            Assert.True(LantavoDatabaseManagement.InitializeAccountingDatabase("Accounting", _directory));

            var serverSetting = new LantavoServerSetting { DatabaseDirectory = _directory };
            var settingManager = MailboxServerContext.Answer<ILantavoSettingManager>(call =>
            {
                switch (call.MethodName)
                {
                    case "get_ServerSetting": return serverSetting;
                    case "get_ServerDataDirectory": return _directory;
                    case "get_ServerType": return LantavoServerType.Online;
                    default: return null;
                }
            });
            var sessionManager = MailboxServerContext.Answer<ILantavoSessionManager>(call => null);
            var licenseManager = new LantavoLicenseManager(settingManager);
            var mapping = new LantavoFeatureMappingProvider();
            var authorizationService = new LantavoAuthorizationService(
                new LantavoCheckActiveDongleFeaturesPostProcessor(licenseManager, mapping),
                new LantavoFilterActiveDongleFeaturesPostprocessor(licenseManager, mapping));
            _manager = new LantavoUserAccountingManager2(settingManager, sessionManager, new LantavoProviders(), authorizationService);
            _manager.Initialize();
        }

        public void Dispose()
        {
            _manager.Dispose();
            try
            {
                Directory.Delete(_directory, true);
            }
            catch (IOException)
            {
            }
        }

        private LantavoUser SaveLocalUser(string name, string password)
        {
            var administrator = _manager.GetAllRolesAndFeatures().Item1.Single(x => x.DisplayName == "Administrator");
            _manager.SaveUsers(new[] { new LantavoUser { DisplayName = name, Password = password, Roles = { administrator } } });
            return _manager.GetUserByName(name);
        }

        [Fact]
        public void LocalUserIsSavedAndAuthenticatedOnlyWithItsPassword()
        {
            var user = SaveLocalUser("Alice", "s3cret");

            Assert.NotNull(user);
            Assert.True(user.IsLocal);
            Assert.Null(user.Password);
            var session = new LantavoSessionInfo(Guid.NewGuid(), LantavoClientTypes.Rcc, null);
            var container = _manager.AuthenticateUser(new LantavoCredential { Identifier = "alice", Password = "s3cret" }, session);
            Assert.NotNull(container);
            Assert.Equal("Alice", container.User.DisplayName);
            Assert.Null(_manager.AuthenticateUser(new LantavoCredential { Identifier = "Alice", Password = "wrong" }, session));
            Assert.Null(_manager.AuthenticateUser(new LantavoCredential { Identifier = "Nobody", Password = "s3cret" }, session));

            // Without an identifier: the anonymous session the server allows by default, with its own token.
            var anonymous = _manager.AuthenticateUser(new LantavoCredential(), session);
            Assert.Null(anonymous.User);
            Assert.NotEqual(Guid.Empty, anonymous.AuthenticationToken);
        }

        [Fact]
        public void InactiveUserIsRefused()
        {
            var user = SaveLocalUser("Bob", "pa55");
            user.IsActive = false;
            _manager.SaveUsers(new[] { user });

            Assert.False(_manager.GetUserByName("Bob").IsActive);
            Assert.Null(_manager.GetAuthenticatedUser(new LantavoCredential { Identifier = "Bob", Password = "pa55" }));
        }

        [Fact]
        public void AdministratorStaysActiveWhenNoOtherAdministratorIsLeft()
        {
            var administrator = _manager.GetUserByName("Administrator");
            administrator.IsActive = false;
            _manager.SaveUsers(new[] { administrator });

            Assert.True(_manager.GetUserByName("Administrator").IsActive);
        }

        [Fact]
        public void FeatureClaimsLeaveOutLicensedFeatures()
        {
            SaveLocalUser("Carol", "c4rol");
            var session = new LantavoSessionInfo(Guid.NewGuid(), LantavoClientTypes.Rcc, null);

            var container = _manager.AuthenticateUser(new LantavoCredential { Identifier = "Carol", Password = "c4rol" }, session);

            var features = container.Claims.Where(x => x.ClaimType == "http://www.vendor.example/claims/allowedfeature").Select(x => (string)x.Resource).ToList();
            // Nothing is licensed, so no feature of the user's roles passes the licence check.
            Assert.NotEmpty(container.User.GetFeatures());
            Assert.Empty(features);
            Assert.Contains(container.Claims, x => x.ClaimType == LantavoClaim.AuthenticationClaimType);
        }
    }
}
