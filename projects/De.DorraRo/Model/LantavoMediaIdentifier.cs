namespace De.DorraRo.Model
{
    using System;
    using System.Globalization;
    using System.Runtime.Serialization;
    using De.DorraRo;

    /// <summary>
    /// Identifies a medium: media group, media id, version and colorant set, and the tag it was chosen by.
    /// Two identifiers are equal when all of these are equal.
    /// </summary>
    [DataContract]
    public class LantavoMediaIdentifier : IEquatable<LantavoMediaIdentifier>
    {
        [DataMember]
        public int MediaGroupId { get; set; }

        [DataMember]
        public long MediaId { get; set; }

        [DataMember]
        public long MediaVersionId { get; set; }

        [DataMember]
        public LantavoColorantTypes ColorantType { get; set; }

        [DataMember]
        public long TagId { get; set; }

        [DataMember]
        public LantavoTagType TagType { get; set; }

        /// <summary>
        /// The media id in invariant culture, as printers name media.
        /// </summary>
        public string GetMediaIdAsString()
        {
            return this.MediaId.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// True for the same medium of the same media group, whatever version, colorants or tag.
        /// </summary>
        public bool IsSameMedia(LantavoMediaIdentifier other)
        {
            return other != null && this.MediaGroupId == other.MediaGroupId && this.MediaId == other.MediaId;
        }

        /// <summary>
        /// True when group, id, version and colorants are equal (the tag is not compared).
        /// </summary>
        public bool ValueEquals(LantavoMediaIdentifier other)
        {
            return this.ValueEquals(other, true);
        }

        /// <summary>
        /// True when group, id and colorants are equal, and the version too if <paramref name="compareVersion"/>.
        /// </summary>
        public bool ValueEquals(LantavoMediaIdentifier other, bool compareVersion)
        {
            return this.IsSameMedia(other) && this.ColorantType == other.ColorantType
                   && (!compareVersion || this.MediaVersionId == other.MediaVersionId);
        }

        /// <summary>
        /// Takes over the medium (group, id, version, colorants) of <paramref name="other"/>.
        /// </summary>
        public void UpdateFrom(LantavoMediaIdentifier other)
        {
            if (other != null)
            {
                this.MediaGroupId = other.MediaGroupId;
                this.MediaId = other.MediaId;
                this.MediaVersionId = other.MediaVersionId;
                this.ColorantType = other.ColorantType;
            }
        }

        /// <summary>
        /// Takes over the medium and the tag of <paramref name="other"/>.
        /// </summary>
        public void UpdateComplexFrom(LantavoMediaIdentifier other)
        {
            if (other != null)
            {
                this.UpdateFrom(other);
                this.TagId = other.TagId;
                this.TagType = other.TagType;
            }
        }

        public bool Equals(LantavoMediaIdentifier other)
        {
            return this.ValueEquals(other) && this.TagId == other.TagId && this.TagType == other.TagType;
        }

        public override bool Equals(object obj)
        {
            return this.Equals(obj as LantavoMediaIdentifier);
        }

        public override int GetHashCode()
        {
            return ((this.MediaGroupId * 397) ^ this.MediaId.GetHashCode()) * 397 ^ this.MediaVersionId.GetHashCode();
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0}/{1}/{2} ({3})", this.MediaGroupId, this.MediaId, this.MediaVersionId, this.ColorantType);
        }
    }
}
