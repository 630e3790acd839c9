namespace De.DorraRo.Model
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// The medium loaded in a feeder.
    /// </summary>
    [DataContract]
    public class LantavoLoadedMedia
    {
        [DataMember]
        public LantavoMediaSizeBidi MediaSize { get; set; }

        [DataMember]
        public LantavoRemainingPaperBidi RemainingPaper { get; set; }

        [DataMember]
        public LantavoMediaIdBidi MediaIdBidi { get; set; }

        [DataMember]
        public LantavoMediaTypeBidi MediaTypeBidi { get; set; }
    }
}
