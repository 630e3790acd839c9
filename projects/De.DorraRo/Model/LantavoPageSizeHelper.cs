using System;
using System.Runtime.Serialization;

namespace De.DorraRo.Model
{
    /// <summary>
    /// A page size joined with its group and main group, as the server hands it to the clients.
    /// </summary>
    [DataContract]
    public class LantavoPageSizeHelper : LantavoPageSize
    {
        private LantavoPageSizeGroupHelper _pageSizeGroupHelper;

        public LantavoPageSizeHelper()
        {
        }

        /// <summary>
        /// Copies the page size and joins copies of its group and main group.
        /// </summary>
        public LantavoPageSizeHelper(LantavoPageSize pageSize, LantavoPageSizeGroup pageSizeGroup, LantavoPageSizeMainGroup pageSizeMainGroup)
        {
            if (pageSize == null)
                throw new ArgumentNullException(nameof(pageSize));
            this.CopyContentFrom(pageSize, false);
            this.PageSizeGroupHelper = new LantavoPageSizeGroupHelper(pageSizeGroup, pageSizeMainGroup);
        }

        [DataMember]
        public LantavoPageSizeGroupHelper PageSizeGroupHelper
        {
            get { return this._pageSizeGroupHelper; }
            set { this.SetField(ref this._pageSizeGroupHelper, value); }
        }
    }
}
