using System;
using System.Runtime.Serialization;

namespace De.DorraRo.Model
{
    /// <summary>
    /// A main group of page size groups (ISO, inch, JIS...).
    /// </summary>
    [DataContract]
    public class LantavoPageSizeMainGroup : LantavoListEntry
    {
        public override void CopyContentFrom(ILantavoListEntry other)
        {
            this.CopyContentFrom(other, false);
        }

        /// <summary>
        /// Copies the other entry; with <paramref name="ignoreId"/> the own id stays.
        /// </summary>
        public void CopyContentFrom(ILantavoListEntry other, bool ignoreId)
        {
            int id = this.Id;
            base.CopyContentFrom(other);
            if (ignoreId)
                this.Id = id;
        }

        /// <summary>
        /// True when the other main group has the same name (ignoring case) and localization key.
        /// </summary>
        public bool ContentEquals(LantavoPageSizeMainGroup other)
        {
            return other != null
                && string.Equals(this.DisplayName, other.DisplayName, StringComparison.OrdinalIgnoreCase)
                && string.Equals(this.LocalizationKey, other.LocalizationKey, StringComparison.Ordinal);
        }

        /// <summary>
        /// True when the other main group has the same name and flags; the id and the tag type are
        /// compared unless they are ignored.
        /// </summary>
        public bool ValueEquals(LantavoPageSizeMainGroup other, bool ignoreId, bool ignoreTagType)
        {
            return this.ContentEquals(other)
                && (ignoreId || this.Id == other.Id)
                && (ignoreTagType || this.TagType == other.TagType)
                && string.Equals(this.DisplayName, other.DisplayName, StringComparison.Ordinal)
                && this.IsActive == other.IsActive
                && this.IsVisible == other.IsVisible;
        }
    }
}
