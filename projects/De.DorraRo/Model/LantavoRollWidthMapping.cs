using System.Runtime.Serialization;

namespace De.DorraRo.Model
{
    /// <summary>
    /// How a folding preset folds an image printed on one roll: which images go onto the roll (by
    /// edge lengths), how they are placed and which folding program the folder runs.
    /// </summary>
    [DataContract]
    public class LantavoRollWidthMapping
    {
        /// <summary>
        /// The roll width in millimetres.
        /// </summary>
        [DataMember]
        public double RollWidth { get; set; }

        [DataMember]
        public int MediaSizeId { get; set; }

        /// <summary>
        /// The lengths of the short image edge that this roll takes.
        /// </summary>
        [DataMember]
        public LantavoMillimeterRange ShortEdgeRange { get; set; } = new LantavoMillimeterRange();

        /// <summary>
        /// The lengths of the long image edge that this roll takes.
        /// </summary>
        [DataMember]
        public LantavoMillimeterRange LongEdgeRange { get; set; } = new LantavoMillimeterRange();

        [DataMember]
        public LantavoAnchorRoll Alignment { get; set; }

        [DataMember]
        public LantavoRotation FallbackRotationPortrait { get; set; }

        [DataMember]
        public LantavoRotation FallbackRotationLandscape { get; set; }

        [DataMember]
        public int FoldingProgramNumber { get; set; }

        /// <summary>
        /// The corner the legend (title block) of the drawing has to end up in.
        /// </summary>
        [DataMember]
        public LantavoCorner LegendLocation { get; set; }

        /// <summary>
        /// The delay in seconds before the next page is sent to the folder.
        /// </summary>
        [DataMember]
        public int DelayForNextPage { get; set; }

        /// <summary>
        /// The lengths (millimetres, separated by ';') the image length is snapped to; empty for
        /// none.
        /// </summary>
        [DataMember]
        public string SnapToLength { get; set; } = string.Empty;
    }
}
