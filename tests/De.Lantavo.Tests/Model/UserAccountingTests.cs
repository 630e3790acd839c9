using System.Linq;
using De.DalnoVel;
using De.DorraRo;
using De.DorraRo.Model;
using De.Lantavo.Server;
using Xunit;

namespace De.Lantavo.Tests.Model
{
    /// <summary>
    /// Rules of the user accounting model: derived activity, content copy, features, accounting fields and settings.
    /// </summary>
    public class UserAccountingTests
    {
        private static LantavoAccountingItem Item(long id, string name) => new LantavoAccountingItem { Id = id, DisplayName = name };

        [Fact]
        public void ActivityAndDeletionFollowTheirTimeStamps()
        {
            var user = new LantavoUser { Id = 7, DisplayName = "anna" };
            Assert.True(user.IsActive);
            Assert.False(user.IsDeleted);
            Assert.Equal("7", user.Sid);

            user.IsActive = false;
            user.IsDeleted = true;
            Assert.NotNull(user.DeactivatedAt);
            Assert.NotNull(user.DeletedAt);

            user.DeactivatedAt = null;
            Assert.True(user.IsActive);
        }

        [Fact]
        public void CopyContentReportsChangesAndKeepsReferencesWhenAsked()
        {
            var role = new LantavoRole { Id = 1, DisplayName = "User" };
            var stored = new LantavoUser { Id = 3, DisplayName = "bob", Roles = { role } };
            var incoming = new LantavoUser { Id = 3, DisplayName = "bob", Email = "bob@example.test" };

            Assert.False(stored.ContentEquals(incoming));
            Assert.True(stored.CopyContentFrom(incoming, true, true));
            Assert.Equal("bob@example.test", stored.Email);
            Assert.Same(role, stored.Roles.Single());
            Assert.False(stored.CopyContentFrom(incoming, true, true));

            Assert.True(stored.CopyContentFrom(incoming));
            Assert.Empty(stored.Roles);
        }

        [Fact]
        public void UserFeaturesComeFromActiveRolesOnce()
        {
            var print = new LantavoFeature { Id = 1, Key = "MonoPrint" };
            var scan = new LantavoFeature { Id = 2, Key = "MonoScan" };
            var user = new LantavoUser
            {
                Roles =
                {
                    new LantavoRole { Id = 1, Features = { print } },
                    new LantavoRole { Id = 2, Features = { print } },
                    new LantavoRole { Id = 3, Features = { scan }, IsActive = false },
                }
            };

            Assert.Equal(new[] { "MonoPrint" }, user.GetFeatures().Select(x => x.Key));
        }

        [Fact]
        public void FieldMergeUpdatesItemsInPlaceAndReportsActiveChanges()
        {
            var field = new LantavoAccountingFieldContainer(new LantavoAccountingTag { Id = 1, DisplayName = "Project" });
            var kept = Item(1, "A");
            field.AddItem(kept);
            field.AddItem(Item(2, "B"));

            var latest = new LantavoAccountingFieldContainer(new LantavoAccountingTag { Id = 1, DisplayName = "Project" });
            latest.AddItem(Item(3, "C"));
            latest.AddItem(new LantavoAccountingItem { Id = 1, DisplayName = "A2", IsActive = false });

            var result = field.Merge(latest);

            Assert.False(result.ContainerUpdated);
            Assert.True(result.ItemsUpdated);
            Assert.True(result.ActiveItemsUpdated);
            Assert.Equal(new long[] { 3, 1 }, field.Items.Select(x => x.Id));
            Assert.Same(kept, field.Items[1]);
            Assert.Equal("A2", kept.DisplayName);
            Assert.Equal(new long[] { 3 }, field.ActiveItems.Select(x => x.Id));
            Assert.False(field.Merge(latest).ItemsUpdated);
        }

        [Fact]
        public void AccountingItemWithASeparatorInItsPasswordSurvivesExportAndImport()
        {
            var key = new byte[] { 0xac, 0x4e, 0xf1 };
            var item = new LantavoAccountingItem { DisplayName = "Project 7", Password = "red,green", ServerAuthenticationSecret = key, ServerAuthenticationSalt = key,
                ClientAuthenticationSecret = key, ClientAuthenticationSalt = key };

            string line = LantavoImportExportTools.ConvertAccountingItemToLine(item, ',', ';');
            var imported = LantavoImportExportTools.ConvertAccountingItemFromLine(line, ',', ';').Item1;

            Assert.NotNull(imported);
            Assert.Equal("Project 7", imported.DisplayName);
            Assert.Equal("red,green", imported.Password);
        }

        [Fact]
        public void SecuredPrintTurnsOffAnonymousUseAndDomainChangesAreReported()
        {
            var data = new LantavoUserAccountingManagerData();
            var changedObjects = 0;
            data.DomainSetting.ObjectChanged += (s, e) => changedObjects++;

            data.MergeSetting(new LantavoUserAccountingSetting { EnforceSecuredPrint = true, DomainServerName = "dc1" }, out var anyChanged, out var domainChanged);

            Assert.True(anyChanged && domainChanged);
            Assert.False(data.IsAnonymousUsageAllowed);
            Assert.Equal(1, changedObjects);

            var setting = data.MakeSetting(false);
            data.MergeSetting(setting, out anyChanged, out domainChanged);
            Assert.False(anyChanged || domainChanged);
        }
    }
}
