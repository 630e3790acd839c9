using System.Runtime.Serialization;

namespace De.DorraRo.Model
{
    /// <summary>
    /// The filters that the graphics engine applies to an image of one colour space, in the order
    /// of the engine (see LantavoGraphicsEngineParameterConverter.GetGraphicsEngineSetupFilterChain).
    /// </summary>
    [DataContract]
    [KnownType(typeof(LantavoScanFilterChainColor))]
    [KnownType(typeof(LantavoScanFilterChainMono))]
    public class LantavoFilterChain
    {
        /// <summary>Creates a chain with every filter in its neutral state.</summary>
        public LantavoFilterChain()
        {
            this.CreateMissingFilters();
        }

        [DataMember]
        public long Id { get; set; }

        [DataMember]
        public LantavoFilterBlackWhitePoint BlackWhitePoint { get; set; }

        [DataMember]
        public LantavoFilterGreyCorrection GreyCorrection { get; set; }

        [DataMember]
        public LantavoFilterGammaAdjust GammaAdjust { get; set; }

        [DataMember]
        public LantavoFilterSnapGrey SnapGrey { get; set; }

        [DataMember]
        public LantavoFilterSharpSmooth SharpSmooth { get; set; }

        [DataMember]
        public LantavoFilterColorExchange ColorExchange { get; set; }

        [DataMember]
        public LantavoFilterAutoThreshold AutoThreshold { get; set; }

        [DataMember]
        public LantavoFilterSnapBlackWhite SnapBlackWhite { get; set; }

        [DataMember]
        public LantavoFilterModifyMonochrome ModifyMonochrome { get; set; }

        /// <summary>
        /// Creates every filter that is missing (e.g. after deserialization, which runs no
        /// constructor).
        /// </summary>
        public void CreateMissingFilters()
        {
            this.BlackWhitePoint = this.BlackWhitePoint ?? new LantavoFilterBlackWhitePoint();
            this.GreyCorrection = this.GreyCorrection ?? new LantavoFilterGreyCorrection();
            this.GammaAdjust = this.GammaAdjust ?? new LantavoFilterGammaAdjust();
            this.SnapGrey = this.SnapGrey ?? new LantavoFilterSnapGrey();
            this.SharpSmooth = this.SharpSmooth ?? new LantavoFilterSharpSmooth();
            this.ColorExchange = this.ColorExchange ?? new LantavoFilterColorExchange();
            this.AutoThreshold = this.AutoThreshold ?? new LantavoFilterAutoThreshold();
            this.SnapBlackWhite = this.SnapBlackWhite ?? new LantavoFilterSnapBlackWhite();
            this.ModifyMonochrome = this.ModifyMonochrome ?? new LantavoFilterModifyMonochrome();
        }
    }
}
