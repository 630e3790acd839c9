namespace De.DorraRo.Model
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Hardware options of a scanner.
    /// </summary>
    [DataContract]
    public class LantavoScannerSpecificSetting
    {
        [DataMember]
        public bool AutomaticThresholdMode { get; set; }

        [DataMember]
        public bool RemoveBackground { get; set; }

        [DataMember]
        public bool Despeckle { get; set; }

        [DataMember]
        public double Sharpness { get; set; }

        [DataMember]
        public double ReadKind { get; set; }

        [DataMember]
        public double Threshold { get; set; }

        [DataMember]
        public double Contrast { get; set; }

        [DataMember]
        public LantavoDorrelorScanOriginalType DorrelorScanOriginalType { get; set; }
    }
}
