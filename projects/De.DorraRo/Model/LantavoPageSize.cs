using System;
using System.Runtime.Serialization;

namespace De.DorraRo.Model
{
    /// <summary>
    /// A page size in millimetres (width before height) that belongs to a page size group.
    /// </summary>
    [DataContract]
    public class LantavoPageSize : LantavoListEntry
    {
        private double _width;
        private double _height;
        private int _groupId;
        private string _shortName;

        [DataMember]
        public double Width
        {
            get { return this._width; }
            set { this.SetField(ref this._width, value); }
        }

        [DataMember]
        public double Height
        {
            get { return this._height; }
            set { this.SetField(ref this._height, value); }
        }

        /// <summary>
        /// The id of the <see cref="LantavoPageSizeGroup"/> the size belongs to.
        /// </summary>
        [DataMember]
        public int GroupId
        {
            get { return this._groupId; }
            set { this.SetField(ref this._groupId, value); }
        }

        [DataMember]
        public string ShortName
        {
            get { return this._shortName; }
            set { this.SetField(ref this._shortName, value); }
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
            var pageSize = other as LantavoPageSize;
            if (pageSize != null)
            {
                this.Width = pageSize.Width;
                this.Height = pageSize.Height;
                this.GroupId = pageSize.GroupId;
                this.ShortName = pageSize.ShortName;
            }
        }

        /// <summary>
        /// True when the other entry has the same size in the same group.
        /// </summary>
        public bool ContentEquals(LantavoPageSize other)
        {
            return other != null
                && this.Width.Equals(other.Width)
                && this.Height.Equals(other.Height)
                && this.GroupId == other.GroupId;
        }

        /// <summary>
        /// True when the other entry has the same name, flags and content; the id and the tag type
        /// are compared unless they are ignored.
        /// </summary>
        public bool ValueEquals(LantavoPageSize other, bool ignoreId, bool ignoreTagType)
        {
            return this.ContentEquals(other)
                && (ignoreId || this.Id == other.Id)
                && (ignoreTagType || this.TagType == other.TagType)
                && string.Equals(this.DisplayName, other.DisplayName, StringComparison.Ordinal)
                && string.Equals(this.ShortName, other.ShortName, StringComparison.Ordinal)
                && this.IsActive == other.IsActive
                && this.IsVisible == other.IsVisible;
        }
    }
}
