using System;

namespace De.Lantavo.Client.XamlTools
{
    /// <summary>
    /// Tells the client which features the authenticated user may use.
    /// </summary>
    public interface ILantavoFeatureManager
    {
        /// <summary>
        /// Raised when the active features have changed (log-on, log-off, new claims).
        /// </summary>
        event EventHandler FeaturesChanged;

        /// <summary>
        /// Returns true when at least one of the features with the given keys is active.
        /// </summary>
        bool FeatureActive(params string[] featureKeys);
    }
}
