using De.DorraRo.Model;
using System.Collections.Generic;

namespace De.Lantavo.Server
{
    /// <summary>
    /// Resolves the media and print mode a job area asks for into the media and print mode of its target.
    /// </summary>
    public interface ILantavoClusterJobTargeting
    {
        /// <summary>
        /// Resolves the media and print mode identifiers of a job area against the available media.
        /// </summary>
        void ResolveMediaAndPrintModeIdentifier(LantavoJobArea jobArea, IEnumerable<LantavoMediaInfoSubset> mediaInfoSubsets);
    }
}
