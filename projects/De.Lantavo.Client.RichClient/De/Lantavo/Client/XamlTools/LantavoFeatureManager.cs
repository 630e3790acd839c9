using System;
using System.ComponentModel;
using System.Linq;
using De.DorraRo;
using De.Lantavo.Client.Common.Controllers;

namespace De.Lantavo.Client.XamlTools
{
    /// <summary>
    /// Tells which features the authenticated user may use: the features of the user's active roles; the client's
    /// activation (<see cref="LantavoFeatureActivation.Activated"/>) is always active.
    /// </summary>
    public class LantavoFeatureManager : ILantavoFeatureManager
    {
        private readonly ILantavoAuthenticationProvider authenticationProvider;

        /// <summary>
        /// Initializes the manager with the provider of the user's authentication.
        /// </summary>
        public LantavoFeatureManager(ILantavoAuthenticationProvider authenticationProvider)
        {
            if (authenticationProvider == null) throw new ArgumentNullException(nameof(authenticationProvider));
            this.authenticationProvider = authenticationProvider;
            this.authenticationProvider.PropertyChanged += this.AuthenticationProvider_PropertyChanged;
        }

        /// <summary>
        /// Raised when the user's authentication, and with it the active features, changed.
        /// </summary>
        public event EventHandler FeaturesChanged;

        /// <summary>
        /// Returns true when at least one of the features with the given keys is active.
        /// </summary>
        public bool FeatureActive(params string[] featureKeys)
        {
            if (featureKeys == null || featureKeys.Length == 0 || featureKeys.Contains(LantavoFeatureActivation.Activated.ToString()))
            {
                return true;
            }

            var user = this.authenticationProvider.Authentication?.User;
            return user != null && user.GetFeatures().Any(x => featureKeys.Contains(x.Key));
        }

        private void AuthenticationProvider_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                if (e.PropertyName == nameof(ILantavoAuthenticationProvider.Authentication))
                {
                    this.FeaturesChanged?.Invoke(this, EventArgs.Empty);
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }
    }
}
