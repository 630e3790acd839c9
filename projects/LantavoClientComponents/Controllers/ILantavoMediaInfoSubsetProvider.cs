namespace De.Lantavo.Client.Common.Controllers
{
    using System.Collections.Generic;
    using De.DorraRo.Model;

    /// <summary>
    /// Gives the media of a target.
    /// </summary>
    public interface ILantavoMediaInfoSubsetProvider
    {
        /// <summary>
        /// Gets the media of the target; empty when none are known.
        /// </summary>
        IEnumerable<LantavoMediaInfoSubset> GetMediaInfoSubsetsForTarget(long targetId);
    }
}
