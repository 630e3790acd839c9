namespace De.DorraRo.Model
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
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

        /// <summary>
        /// Sets the media id to the medium of <paramref name="mediaInfoSubsets"/> whose media type is the
        /// loaded media type (a loaded one first); keeps it when the current medium has that type or none fits.
        /// </summary>
        public void AdjustMediaId(IEnumerable<LantavoMediaInfoSubset> mediaInfoSubsets)
        {
            if (this.MediaIdBidi == null || this.MediaTypeBidi == null || mediaInfoSubsets == null)
            {
                return;
            }

            var fitting = mediaInfoSubsets.Where(x => x.MediaType != null && x.MediaType.MediaTypeParameter == this.MediaTypeBidi.MediaTypeDisplayName).ToList();
            if (fitting.Any(x => x.Identifier.GetMediaIdAsString() == this.MediaIdBidi.MediaId))
            {
                return;
            }

            var medium = fitting.FirstOrDefault(x => x.IsLoaded) ?? fitting.FirstOrDefault();
            if (medium != null)
            {
                this.MediaIdBidi.MediaId = medium.Identifier.MediaId.ToString(CultureInfo.InvariantCulture);
            }
        }
    }
}
