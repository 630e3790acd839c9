using De.DorraRo;
using De.DorraRo.Model;
using System;
using System.Collections.Generic;
using System.Linq;

namespace De.Lantavo.Server
{
    /// <summary>
    /// Managing role-based access to certain application features for users and roles.
    /// </summary>
    public class LantavoAuthorizationService : ILantavoAuthorizationService
    {
        private ILantavoAuthorizationPostprocessor[] _postProcessors;

        /// <summary>
        /// Initialize the authorization service with the specified postprocessors which can
        /// change the list of features returned to the user, e.g. to remove some of these
        /// features for technical reasons.
        /// </summary>
        /// <param name="postProcessors">All authorization postprocessors to be applied.</param>
        public LantavoAuthorizationService(params ILantavoAuthorizationPostprocessor[] postProcessors)
        {
            // With the params form, calling with no arguments yields an empty array, so the trace
            // lines below can read Length.
            this._postProcessors = postProcessors;
        }

        /// <summary>
        /// Get all features of the specified user and return them as a list of claims.
        /// </summary>
        /// <param name="user"><see cref="LantavoUser"/> to retrieve features for.</param>
        /// <returns>List of claims
        /// representing all features the user may access.</returns>
        public IEnumerable<LantavoClaim> AuthorizeFeaturesFor(LantavoUser user)
        {
            if (user == null)
            {
                throw new ArgumentNullException("user");
            }

            var features = user.GetFeatures();

            LantavoTracer.TraceDebug(
                "Checking {0} features of user {1} with {2} processors", 
                features.Count,
                user.DisplayName,
                _postProcessors.Length);

            return AuthorizeFeaturesFor(features, _postProcessors);
        }

        /// <summary>
        /// Get all features of the specified role and return them as a list of claims.
        /// </summary>
        /// <param name="role"><see cref="LantavoRole"/> to retrieve features for.</param>
        /// <returns>List of claims
        /// representing all features the role may access.</returns>
        public IEnumerable<LantavoClaim> AuthorizeFeaturesFor(LantavoRole role)
        {
            if (role == null)
            {
                throw new ArgumentNullException("role");
            }

            var features = role.Features;

            LantavoTracer.TraceDebug(
                "Checking {0} features of role {1} with {2} processors",
                features.Count,
                role.DisplayName,
                _postProcessors.Length);

            return AuthorizeFeaturesFor(features, _postProcessors);
        }

        /// <summary>
        /// Get the permitted features from the given list of features.
        /// </summary>
        /// <param name="features">List of features to check against the authorization policy.</param>
        /// <param name="postProcessors">Authorization postprocessors to use.</param>
        /// <returns>Allowed features.</returns>
        public static IEnumerable<LantavoClaim> AuthorizeFeaturesFor(
            IEnumerable<LantavoFeature> features,
            ILantavoAuthorizationPostprocessor[] postProcessors)
        {
            // A null chain is treated as empty, so every input feature becomes a claim unchanged;
            // features itself must not be null.
            postProcessors = postProcessors ?? new ILantavoAuthorizationPostprocessor[0];

            // Copying first means the caller's collection is never handed to a processor.
            var permittedFeatures = features.ToList();

            // Processors run in ascending Order, each receiving only what the previous one kept,
            // so a feature removed earlier can never reach a later processor. OrderBy is stable,
            // so processors with equal Order keep their array order.
            foreach (var postProcessor in postProcessors.OrderBy(c => c.Order))
            {
                // Materializing after each step keeps a lazy processor result from being
                // re-evaluated by later processors or by the final projection.
                permittedFeatures = postProcessor.Process(permittedFeatures).ToList();
            }

            // One claim per remaining feature, carrying the feature key; duplicate keys produce
            // duplicate claims.
            return permittedFeatures.Select(
                current => new LantavoClaim(
                    "http://www.vendor.example/claims/allowedfeature",
                    current.Key,
                    "FeaturePermitted")).ToList();
        }
    }
}
