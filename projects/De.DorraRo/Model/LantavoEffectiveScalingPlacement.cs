namespace De.DorraRo.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// What an area's scaling and placement settings come to on the output: the scaling factor,
    /// the rotation, the anchor and the white border around the printed area, and the folding
    /// program with its delay when the area is folded.
    /// </summary>
    [DataContract]
    public class LantavoEffectiveScalingPlacement
    {
        public LantavoEffectiveScalingPlacement()
        {
            this.ScalingFactor = 1.0d;
            this.OutputWhiteBorder = new LantavoMillimeterBorder();
            this.OutputDelayForNextPage = LantavoPrintObject.UndefinedDelayForNextPage;
        }

        [DataMember]
        public double ScalingFactor { get; set; }

        [DataMember]
        public LantavoRotation OutputRotation { get; set; }

        [DataMember]
        public LantavoAnchorRoll OutputAnchorRoll { get; set; }

        [DataMember]
        public LantavoMillimeterBorder OutputWhiteBorder { get; set; }

        [DataMember]
        public int OutputFoldingProgramNumber { get; set; }

        [DataMember]
        public int OutputDelayForNextPage { get; set; }
    }
}
