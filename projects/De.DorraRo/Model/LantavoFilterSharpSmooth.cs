using System.Runtime.Serialization;

namespace De.DorraRo.Model
{
    /// <summary>
    /// Filter that sharpens, smooths or descreens.
    /// </summary>
    [DataContract]
    public class LantavoFilterSharpSmooth
    {
        [DataMember]
        public long Id { get; set; }

        [DataMember]
        public LantavoSharpSmoothMode Mode { get; set; }

        [DataMember]
        public double SharpValue { get; set; }

        [DataMember]
        public double SmoothValue { get; set; }

        [DataMember]
        public double FilterRadius { get; set; }

        [DataMember]
        public bool LuminosityOnly { get; set; }

        [DataMember]
        public bool GreySteered { get; set; }

        [DataMember]
        public bool SimpleGrey { get; set; }

        [DataMember]
        public LantavoDescreenMode DescreenMode { get; set; }

        [DataMember]
        public LantavoClampRgb RgbClampMode { get; set; }

        [DataMember]
        public double AdaptiveSharpLevel { get; set; }

        [DataMember]
        public double AdaptiveSharpLimit { get; set; }

        [DataMember]
        public double AdaptiveSmoothLevel { get; set; }

        [DataMember]
        public double AdaptiveSmoothLimit { get; set; }

        [DataMember]
        public double TransferFactor { get; set; }

        [DataMember]
        public double PrimalTransfer { get; set; }
    }
}
