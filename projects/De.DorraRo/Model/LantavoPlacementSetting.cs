using System.Runtime.Serialization;

namespace De.DorraRo.Model
{
    /// <summary>
    /// Where the image of a job area is placed on the roll and with which white border.
    /// </summary>
    [DataContract]
    [System.ComponentModel.DataAnnotations.Schema.ComplexType]
    public class LantavoPlacementSetting
    {
        [DataMember]
        public long Id { get; set; }

        [DataMember]
        public LantavoPlacementMode PlacementMode { get; set; }

        [DataMember]
        public LantavoAnchorRoll AnchorRoll { get; set; }

        /// <summary>
        /// Whether the image is cut at the printer margins (or shrunk into them).
        /// </summary>
        [DataMember]
        public bool DoCropOnPrinterMargins { get; set; }

        /// <summary>
        /// The white border around the image in millimetres.
        /// </summary>
        [DataMember]
        public LantavoMillimeterBorder Border { get; set; } = new LantavoMillimeterBorder();

        /// <summary>
        /// The page size helper of a defined placement page.
        /// </summary>
        [DataMember]
        public int PageSizeId { get; set; }

        [DataMember]
        public double PageSizeWidth { get; set; }

        [DataMember]
        public double PageSizeHeight { get; set; }

        [DataMember]
        public LantavoOrientation PageSizeOrientation { get; set; }

        /// <summary>
        /// Sets the default: anchored at the roll default, no border, with the given standard page
        /// size preselected.
        /// </summary>
        public void Initialize(int pageSizeId)
        {
            this.PlacementMode = LantavoPlacementMode.Anchored;
            this.AnchorRoll = LantavoAnchorRoll.Default;
            this.DoCropOnPrinterMargins = false;
            this.Border = new LantavoMillimeterBorder();
            this.PageSizeId = pageSizeId;
            this.PageSizeWidth = 0;
            this.PageSizeHeight = 0;
            this.PageSizeOrientation = LantavoOrientation.Portrait;
        }
    }
}
