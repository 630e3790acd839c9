namespace De.DorraRo.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// The extra scale factors the host printer applies to prints on one medium.
    /// </summary>
    [DataContract]
    public class LantavoMediaZoom
    {
        public LantavoMediaZoom()
        {
            this.ZoomX = 1d;
            this.ZoomY = 1d;
        }

        /// <summary>
        /// A zoom of 1 in both directions for the medium.
        /// </summary>
        public LantavoMediaZoom(long mediaId)
            : this()
        {
            this.MediaId = mediaId;
        }

        [DataMember]
        public long MediaId { get; set; }

        [DataMember]
        public double ZoomX { get; set; }

        [DataMember]
        public double ZoomY { get; set; }
    }
}
