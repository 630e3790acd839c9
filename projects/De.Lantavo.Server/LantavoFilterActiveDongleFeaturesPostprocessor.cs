/*
 * Filters a list of authorization features by licence. Each feature key goes through the mapping
 * provider to get an id. Id 0 means the feature always passes. Any other id, including -1 from a
 * provider that could not resolve the key, is checked with the license manager, and only licensed
 * features are kept. The input list is left unchanged, and a new list is returned.
 */
namespace De.Lantavo.Server
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using De.DorraRo;
    using De.DorraRo.Model;
    using De.Lantavo.Server.Mappings;

    public class LantavoFilterActiveDongleFeaturesPostprocessor : ILantavoAuthorizationPostprocessor
    {
        private ILantavoLicenseManager _licenseManager;

        private ILantavoMappingProvider<string, int> _mappingProvider;

        /// <summary>
        /// Int32.MaxValue is the largest possible int, so no other postprocessor can report a
        /// higher Order.
        /// </summary>
        public int Order
        {
            get
            {
                return Int32.MaxValue;
            }
        }

        public LantavoFilterActiveDongleFeaturesPostprocessor(ILantavoLicenseManager licenseManager, ILantavoMappingProvider<string, int> mappingProvider)
        {
            this._licenseManager = licenseManager;
            this._mappingProvider = mappingProvider;
        }

        public IEnumerable<LantavoFeature> Process(IList<LantavoFeature> features)
        {
            if (features == null)
            {
                throw new ArgumentNullException("features");
            }

            string featureKey = string.Empty;
            int mappingID = 0;
            var resultFeatures = new List<LantavoFeature>();
            
            LantavoTracer.TraceDebug("Number of Features for test: {0}.", features.Count());

            foreach (var currentFeature in features)
            {
                featureKey = currentFeature.Key;
                mappingID = _mappingProvider.Map(featureKey);
                
                // Example: a key that maps to 0 is added without asking the license manager. A key
                // that maps to 5 is kept only if IsFeatureLicensed(5) is true.
                if (mappingID == 0)
                {
                    resultFeatures.Add(currentFeature);
                    LantavoTracer.TraceDebug("Feature {0} is always allowed.", currentFeature.Key);
                }
                else if (_licenseManager.IsFeatureLicensed(mappingID))
                {
                    resultFeatures.Add(currentFeature);
                    LantavoTracer.TraceDebug("Feature {0} is licensed by Dongle.", currentFeature.Key);
                }
                else
                {
                    LantavoTracer.TraceDebug("Feature {0} is not licensed by Dongle.", currentFeature.Key);
                }
            }

            LantavoTracer.TraceDebug("Number of Features allowed: {0}.", resultFeatures.Count());
            // resultFeatures is already a list, so ToList returns a further copy of it.
            return resultFeatures.ToList();
        }
    }
}
