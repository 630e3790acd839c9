/*
 * Declares how a user or a role is turned into claims, and postprocessors that each take a list of
 * features and return a feature sequence, with an Order value.
 */
using System.Collections.Generic;
using De.DorraRo;
using De.DorraRo.Model;

namespace De.Lantavo.Server
{
    public interface ILantavoAuthorizationPostprocessor
    {
        int Order { get; }
        IEnumerable<LantavoFeature> Process(IList<LantavoFeature> features);
    }

    public interface ILantavoAuthorizationService
    {
        IEnumerable<LantavoClaim> AuthorizeFeaturesFor(LantavoUser user);
        IEnumerable<LantavoClaim> AuthorizeFeaturesFor(LantavoRole role);
    }
}
