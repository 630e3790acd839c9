using System.Runtime.Serialization;

namespace De.DorraRo.Model
{
    /// <summary>
    /// The filter chain of a scan quality setting for colour (RGB) scans.
    /// </summary>
    [DataContract]
    public class LantavoScanFilterChainColor : LantavoFilterChain
    {
    }
}
