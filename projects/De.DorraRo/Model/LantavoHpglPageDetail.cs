namespace De.DorraRo.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// Details of a page of an HP-GL file.
    /// </summary>
    [DataContract(IsReference = true)]
    public class LantavoHpglPageDetail : LantavoPageDetail
    {
        /// <summary>
        /// Whether the page holds raster data.
        /// </summary>
        [DataMember]
        public bool HasRasterContents { get; set; }

        /// <summary>
        /// Whether the page holds vector data.
        /// </summary>
        [DataMember]
        public bool HasVectorContents { get; set; }

        /// <summary>
        /// The resolution the file asks for in dpi (0 when none).
        /// </summary>
        [DataMember]
        public double TargetResolution { get; set; }

        /// <summary>
        /// Whether the file sets a merge control.
        /// </summary>
        [DataMember]
        public bool IsMergeControlSeen { get; set; }

        /// <summary>
        /// Whether the file has no negative pen motion.
        /// </summary>
        [DataMember]
        public bool IsNoNegativeMotion { get; set; }
    }
}
