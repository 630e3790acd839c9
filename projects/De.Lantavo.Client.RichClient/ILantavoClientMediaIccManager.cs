using System;
using System.Threading.Tasks;
using De.DorraRo.Model;

namespace De.Lantavo.Client.RichClient
{
    /// <summary>
    /// Gives the ICC profile of a printer's medium and print mode, downloaded from the server and cached.
    /// </summary>
    public interface ILantavoClientMediaIccManager
    {
        /// <summary>
        /// Gets the path of the ICC profile, downloading it when it is not cached.
        /// </summary>
        Task<string> GetIccProfileAsync(long targetId, LantavoMediaIdentifier mediaIdentifier, LantavoPrintModeIdentifier printModeIdentifier);

        /// <summary>
        /// Gets the path of the ICC profile, waiting for its download when it is not cached.
        /// </summary>
        string GetIccProfile(long targetId, LantavoMediaIdentifier mediaIdentifier, LantavoPrintModeIdentifier printModeIdentifier);
    }
}
