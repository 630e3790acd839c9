namespace De.DorraRo.Model
{
    using System;
    using System.Globalization;
    using System.Runtime.Serialization;
    using De.DorraRo;

    /// <summary>
    /// Identifies a print mode and its version, and the tag it was chosen by.
    /// Two identifiers are equal when all of these are equal.
    /// </summary>
    [DataContract]
    public class LantavoPrintModeIdentifier : IEquatable<LantavoPrintModeIdentifier>
    {
        [DataMember]
        public int PrintModeId { get; set; }

        [DataMember]
        public int PrintModeVersionId { get; set; }

        [DataMember]
        public long TagId { get; set; }

        [DataMember]
        public LantavoTagType TagType { get; set; }

        /// <summary>
        /// Takes over print mode and version of <paramref name="other"/>.
        /// </summary>
        public void UpdateFrom(LantavoPrintModeIdentifier other)
        {
            if (other != null)
            {
                this.PrintModeId = other.PrintModeId;
                this.PrintModeVersionId = other.PrintModeVersionId;
            }
        }

        /// <summary>
        /// Takes over print mode, version and tag of <paramref name="other"/>.
        /// </summary>
        public void UpdateComplexFrom(LantavoPrintModeIdentifier other)
        {
            if (other != null)
            {
                this.UpdateFrom(other);
                this.TagId = other.TagId;
                this.TagType = other.TagType;
            }
        }

        public bool Equals(LantavoPrintModeIdentifier other)
        {
            return other != null && this.PrintModeId == other.PrintModeId && this.PrintModeVersionId == other.PrintModeVersionId
                   && this.TagId == other.TagId && this.TagType == other.TagType;
        }

        public override bool Equals(object obj)
        {
            return this.Equals(obj as LantavoPrintModeIdentifier);
        }

        public override int GetHashCode()
        {
            return (this.PrintModeId * 397) ^ this.PrintModeVersionId;
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0}/{1}", this.PrintModeId, this.PrintModeVersionId);
        }
    }
}
