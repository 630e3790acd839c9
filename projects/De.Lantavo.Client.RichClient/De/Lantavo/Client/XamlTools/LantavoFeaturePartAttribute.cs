using System;
using System.Linq;

namespace De.Lantavo.Client.XamlTools
{
    /// <summary>
    /// Names the features (keys) a view model belongs to; the view model is available when one of them is active.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
    public sealed class LantavoFeaturePartAttribute : Attribute
    {
        /// <summary>
        /// Initializes the attribute with the keys of the features.
        /// </summary>
        public LantavoFeaturePartAttribute(params string[] featureKeys)
        {
            this.FeatureKeys = featureKeys ?? new string[0];
        }

        /// <summary>
        /// Initializes the attribute with feature activations; each one stands for the feature key of its name.
        /// </summary>
        public LantavoFeaturePartAttribute(params LantavoFeatureActivation[] activations)
            : this(activations.Select(x => x.ToString()).ToArray())
        {
        }

        /// <summary>
        /// Gets the keys of the features.
        /// </summary>
        public string[] FeatureKeys { get; private set; }
    }
}
