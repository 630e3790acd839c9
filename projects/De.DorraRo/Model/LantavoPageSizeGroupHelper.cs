using System;
using System.Runtime.Serialization;

namespace De.DorraRo.Model
{
    /// <summary>
    /// A page size group joined with its main group.
    /// </summary>
    [DataContract]
    public class LantavoPageSizeGroupHelper : LantavoPageSizeGroup
    {
        private LantavoPageSizeMainGroup _pageSizeMainGroup;

        public LantavoPageSizeGroupHelper()
        {
        }

        /// <summary>
        /// Copies the group and joins a copy of its main group.
        /// </summary>
        public LantavoPageSizeGroupHelper(LantavoPageSizeGroup pageSizeGroup, LantavoPageSizeMainGroup pageSizeMainGroup)
        {
            if (pageSizeGroup == null)
                throw new ArgumentNullException(nameof(pageSizeGroup));
            if (pageSizeMainGroup == null)
                throw new ArgumentNullException(nameof(pageSizeMainGroup));
            this.CopyContentFrom(pageSizeGroup, false);
            var mainGroup = new LantavoPageSizeMainGroup();
            mainGroup.CopyContentFrom(pageSizeMainGroup, false);
            this.PageSizeMainGroup = mainGroup;
        }

        [DataMember]
        public LantavoPageSizeMainGroup PageSizeMainGroup
        {
            get { return this._pageSizeMainGroup; }
            set { this.SetField(ref this._pageSizeMainGroup, value); }
        }

        /// <summary>
        /// True when the group and its main group are both active and visible; a group of the
        /// given tag type never counts.
        /// </summary>
        public bool IsActiveVisibleGroup(LantavoTagType? tagType = null)
        {
            if (tagType.HasValue && this.TagType == tagType.Value)
                return false;
            return this.IsActive && this.IsVisible
                && this.PageSizeMainGroup != null && this.PageSizeMainGroup.IsActive && this.PageSizeMainGroup.IsVisible;
        }
    }
}
