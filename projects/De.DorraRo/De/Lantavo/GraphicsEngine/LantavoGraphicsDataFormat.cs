namespace De.Lantavo.GraphicsEngine
{
    using System.Runtime.Serialization;
    using De.DorraRo.Model;

    /// <summary>
    /// The format of the image data the graphics engine is about to deliver.
    /// </summary>
    [DataContract]
    public class LantavoGraphicsDataFormat
    {
        [DataMember]
        public bool IsColor { get; set; }

        [DataMember]
        public LantavoResolution Resolution { get; set; }

        /// <summary>
        /// The image size in pixels.
        /// </summary>
        [DataMember]
        public LantavoPixelSize Size { get; set; }

        [DataMember]
        public int BytesPerLine { get; set; }
    }
}
