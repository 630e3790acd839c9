using System.Runtime.Serialization;

namespace De.DorraRo.Model
{
    /// <summary>
    /// The pixel size of a tiled preview: the size of the whole preview, the size that is shown,
    /// and what of the page it shows.
    /// </summary>
    [DataContract]
    public class LantavoPixelSizeWithScaling
    {
        /// <summary>The pixel size of the whole preview.</summary>
        [DataMember]
        public LantavoPixelSize OriginalPixelSize { get; set; }

        /// <summary>The pixel size the preview is rendered at.</summary>
        [DataMember]
        public LantavoPixelSize TargetSize { get; set; }

        /// <summary>Original size divided by target size.</summary>
        [DataMember]
        public double OriginalSizeToTargetSizeRatio { get; set; }

        /// <summary>The area of interest as fractions of the page.</summary>
        [DataMember]
        public LantavoRelativeRectangle RelativeAoiRectangle { get; set; }

        [DataMember]
        public bool SoftProof { get; set; }

        [DataMember]
        public bool GamutWarning { get; set; }

        [DataMember]
        public string CurrentPrinterIcc { get; set; }
    }
}
