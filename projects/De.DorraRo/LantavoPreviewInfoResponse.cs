namespace De.DorraRo
{
    using System.Runtime.Serialization;

    /// <summary>
    /// The layout of the raw image data of a running scan, so that a preview can be built from
    /// the stream.
    /// </summary>
    [DataContract]
    public class LantavoPreviewInfoResponse
    {
        [DataMember]
        public LantavoColorModel ColorModel { get; set; }

        [DataMember]
        public int ColorsPerSample { get; set; }

        [DataMember]
        public int BitsPerColor { get; set; }

        [DataMember]
        public double DpiX { get; set; }

        [DataMember]
        public double DpiY { get; set; }

        [DataMember]
        public uint RowsPerImage { get; set; }

        [DataMember]
        public uint SamplesPerRow { get; set; }

        [DataMember]
        public int BytesPerRow { get; set; }
    }
}
