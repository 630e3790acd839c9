namespace De.DorraRo.Model
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    /// <summary>
    /// A scanner model the system can drive: its names, size limits, resolutions, driver files
    /// and the graphics engine parameters it needs.
    /// </summary>
    [DataContract]
    public class LantavoScannerInfo
    {
        public LantavoScannerInfo()
        {
            this.ScannerDescription = new LantavoScannerDescription();
        }

        [DataMember]
        public int ScannerIndex { get; set; }

        [DataMember]
        public LantavoScannerDescription ScannerDescription { get; set; }

        /// <summary>
        /// The largest original in millimetres: width (X) and length (Y).
        /// </summary>
        [DataMember]
        public LantavoSizeTuple MaximumSize { get; set; }

        [DataMember]
        public LantavoSizeTuple MinimumSize { get; set; }

        /// <summary>
        /// The fixed original widths the scanner detects; null for a scanner that measures any
        /// width.
        /// </summary>
        [DataMember]
        public List<double> WidthList { get; set; }

        [DataMember]
        public LantavoScannerResolution Resolution { get; set; }

        [DataMember]
        public LantavoColorDepths ColorDepth { get; set; }

        [DataMember]
        public LantavoAvailableProperty ScannerSpeedSlow { get; set; }

        [DataMember]
        public LantavoAvailableProperty WhiteNormalization { get; set; }

        /// <summary>
        /// Whether the driver is installed; null while unknown.
        /// </summary>
        [DataMember]
        public bool? Installed { get; set; }

        [DataMember]
        public string ResourceDirectory { get; set; }

        [DataMember]
        public string DriverDirectory { get; set; }

        [DataMember]
        public string IccFile { get; set; }

        [DataMember]
        public string GffScannerType { get; set; }

        [DataMember]
        public string GffGeneralParameters { get; set; }

        [DataMember]
        public string GffAdditionalScannerParameters { get; set; }

        [DataMember]
        public string GffAdditionalScannerJobParameters { get; set; }
    }
}
