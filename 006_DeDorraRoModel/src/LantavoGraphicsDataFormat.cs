using System.Runtime.Serialization;

namespace De.DorraRo.Model
{
    /// <summary>
    /// The format of image data streamed by the graphics engine.
    /// </summary>
    [DataContract]
    public class LantavoGraphicsDataFormat
    {
        /// <summary>True for RGB data, false for one sample a pixel.</summary>
        [DataMember]
        public bool IsColor { get; set; }

        [DataMember]
        public LantavoResolution Resolution { get; set; }

        /// <summary>Size of the image in pixels.</summary>
        [DataMember]
        public LantavoPixelSize Size { get; set; }

        [DataMember]
        public uint BytesPerLine { get; set; }
    }
}
