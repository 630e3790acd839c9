using System;
using System.Runtime.Serialization;

namespace De.DorraRo.Model
{
    /// <summary>
    /// A group of page sizes (a standard such as ISO A) that belongs to a main group.
    /// </summary>
    [DataContract]
    public class LantavoPageSizeGroup : LantavoListEntry
    {
        private int _mainGroupId;

        /// <summary>
        /// The id of the <see cref="LantavoPageSizeMainGroup"/> the group belongs to.
        /// </summary>
        [DataMember]
        public int MainGroupId
        {
            get { return this._mainGroupId; }
            set { this.SetField(ref this._mainGroupId, value); }
        }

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
            var group = other as LantavoPageSizeGroup;
            if (group != null)
                this.MainGroupId = group.MainGroupId;
        }

        /// <summary>
        /// True when the other group has the same name (ignoring case) in the same main group.
        /// </summary>
        public bool ContentEquals(LantavoPageSizeGroup other)
        {
            return other != null
                && this.MainGroupId == other.MainGroupId
                && string.Equals(this.DisplayName, other.DisplayName, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// True when the other group has the same name, flags and content; the id and the tag type
        /// are compared unless they are ignored.
        /// </summary>
        public bool ValueEquals(LantavoPageSizeGroup other, bool ignoreId, bool ignoreTagType)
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
