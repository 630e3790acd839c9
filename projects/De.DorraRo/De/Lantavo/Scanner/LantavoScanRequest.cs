namespace De.Lantavo.Scanner
{
    using System.Runtime.Serialization;
    using De.DorraRo;
    using De.DorraRo.Model;

    /// <summary>
    /// One scan: what to scan, at which resolution and colour mode, and how the scanner measures
    /// the original.
    /// </summary>
    [DataContract]
    public class LantavoScanRequest
    {
        /// <summary>
        /// The resolution of the result in dpi.
        /// </summary>
        [DataMember]
        public double OutputResolution { get; set; }

        /// <summary>
        /// The scanner scans with the output resolution times this factor; must be positive.
        /// </summary>
        [DataMember]
        public double ScalingFactor { get; set; }

        [DataMember]
        public LantavoColorMode ColorMode { get; set; }

        [DataMember]
        public bool IsPreviewScan { get; set; }

        /// <summary>
        /// The size of the original; used for the axes that are not detected automatically.
        /// </summary>
        [DataMember]
        public LantavoMillimeterSize ScanSize { get; set; }

        [DataMember]
        public bool AutomaticWidth { get; set; }

        [DataMember]
        public bool AutomaticHeight { get; set; }

        [DataMember]
        public bool EnsureScanLength { get; set; }

        [DataMember]
        public LantavoScanSpeed ScanSpeed { get; set; }

        [DataMember]
        public LantavoDocumentFormatType DocumentFormatType { get; set; }

        [DataMember]
        public LantavoMirroring Mirroring { get; set; }

        [DataMember]
        public LantavoMillimeterBorder Margins { get; set; }

        [DataMember]
        public bool DoInvert { get; set; }

        [DataMember]
        public bool DoDeskew { get; set; }

        /// <summary>
        /// A text printed above the scanned image; none when empty.
        /// </summary>
        [DataMember]
        public string TopLabel { get; set; }
    }
}
