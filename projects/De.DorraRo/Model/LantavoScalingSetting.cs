using System.Runtime.Serialization;

namespace De.DorraRo.Model
{
    /// <summary>
    /// How the image of a job area is scaled.
    /// </summary>
    [DataContract]
    [System.ComponentModel.DataAnnotations.Schema.ComplexType]
    public class LantavoScalingSetting
    {
        [DataMember]
        public long Id { get; set; }

        [DataMember]
        public LantavoScaleBy ScaleBy { get; set; }

        /// <summary>
        /// The factor when scaling by factor (1 = 100 %).
        /// </summary>
        [DataMember]
        public double Factor { get; set; } = 1.0;

        /// <summary>
        /// The page size helper when scaling to a standard size.
        /// </summary>
        [DataMember]
        public int PageSizeId { get; set; }

        /// <summary>
        /// The target width in millimetres.
        /// </summary>
        [DataMember]
        public double Width { get; set; }

        /// <summary>
        /// The target height in millimetres.
        /// </summary>
        [DataMember]
        public double Height { get; set; }

        [DataMember]
        public bool DoFitToPlacementPage { get; set; }

        /// <summary>
        /// Sets the default: unscaled (factor 1), with the given standard page size preselected.
        /// </summary>
        public void Initialize(int pageSizeId)
        {
            this.ScaleBy = LantavoScaleBy.Factor;
            this.Factor = 1.0;
            this.PageSizeId = pageSizeId;
            this.Width = 0;
            this.Height = 0;
            this.DoFitToPlacementPage = false;
        }
    }
}
