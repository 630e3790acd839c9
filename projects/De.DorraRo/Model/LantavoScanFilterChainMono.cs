using System.Runtime.Serialization;

namespace De.DorraRo.Model
{
    /// <summary>
    /// The filter chain of a scan quality setting for monochrome and gray scans.
    /// </summary>
    [DataContract]
    public class LantavoScanFilterChainMono : LantavoFilterChain
    {
    }
}
