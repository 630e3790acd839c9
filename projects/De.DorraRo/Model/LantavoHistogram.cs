using System.Runtime.Serialization;

namespace De.DorraRo.Model
{
    /// <summary>
    /// A histogram of an image area, one channel per colour component.
    /// </summary>
    [DataContract]
    [KnownType(typeof(LantavoHistogramRgb))]
    [KnownType(typeof(LantavoHistogramLab))]
    public abstract class LantavoHistogram
    {
    }
}
