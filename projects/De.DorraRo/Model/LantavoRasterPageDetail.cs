namespace De.DorraRo.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// Details of a page of a raster file.
    /// </summary>
    [DataContract(IsReference = true)]
    public class LantavoRasterPageDetail : LantavoPageDetail
    {
        public LantavoRasterPageDetail()
        {
            this.SizePixel = new LantavoPixelSize();
            this.InkedAreaPixel = new LantavoPixelRectangle();
            this.Resolution = new LantavoResolution();
        }

        /// <summary>
        /// The page size in pixels.
        /// </summary>
        [DataMember]
        public LantavoPixelSize SizePixel { get; set; }

        /// <summary>
        /// The inked area in pixels.
        /// </summary>
        [DataMember]
        public LantavoPixelRectangle InkedAreaPixel { get; set; }

        /// <summary>
        /// Bits per sample of the image data.
        /// </summary>
        [DataMember]
        public byte BitsPerSample { get; set; }

        /// <summary>
        /// The resolution of the image.
        /// </summary>
        [DataMember]
        public LantavoResolution Resolution { get; set; }

        /// <summary>
        /// Whether the file named no resolution, so a default one was taken.
        /// </summary>
        [DataMember]
        public bool ResolutionIsGuessed { get; set; }
    }
}
