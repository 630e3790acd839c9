using System.Collections.Generic;
using System.ComponentModel;
using De.DorraRo.Model;
using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Client.XamlTools;
using Xunit;

namespace De.Lantavo.Tests.Client
{
    /// <summary>
    /// The WPF client's feature manager: which view models the authenticated user may use.
    /// </summary>
    public class FeatureManagerTests
    {
        private sealed class AuthenticationProvider : ILantavoAuthenticationProvider
        {
            private LantavoAuthenticationContainer _authentication;

            public event PropertyChangedEventHandler PropertyChanged;

            public LantavoAuthenticationContainer Authentication
            {
                get { return _authentication; }
                set
                {
                    _authentication = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Authentication)));
                }
            }
        }

        [Fact]
        public void AFeatureIsActiveThroughAnActiveRoleOfTheUserAndTheActivationAlways()
        {
            var provider = new AuthenticationProvider();
            var featureManager = new LantavoFeatureManager(provider);
            var changes = 0;
            featureManager.FeaturesChanged += (sender, e) => changes++;

            Assert.True(featureManager.FeatureActive(LantavoFeatureActivation.Activated.ToString()));
            Assert.False(featureManager.FeatureActive("QueueView", "QueueEdit"));

            var activeRole = new LantavoRole { Id = 1, IsActive = true, Features = new List<LantavoFeature> { new LantavoFeature { Id = 1, Key = "QueueView" } } };
            var inactiveRole = new LantavoRole { Id = 2, IsActive = false, Features = new List<LantavoFeature> { new LantavoFeature { Id = 2, Key = "QueueAdmin" } } };
            var user = new LantavoUser { Roles = new List<LantavoRole> { activeRole, inactiveRole } };
            provider.Authentication = new LantavoAuthenticationContainer(user, new LantavoClaim[0]);

            Assert.Equal(1, changes);
            Assert.True(featureManager.FeatureActive("QueueView", "QueueEdit"));
            Assert.False(featureManager.FeatureActive("QueueAdmin"));
        }
    }
}
