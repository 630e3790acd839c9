namespace De.DorraRo.Model
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.Serialization;

    /// <summary>
    /// What the size detection found about a print file (type, pages) and where the file is kept.
    /// </summary>
    [DataContract(IsReference = true)]
    public class LantavoFileDetail : LantavoJobDefinitionEntityBase, ILantavoEntityId, ILantavoJobDefinitionEntity<LantavoFileDetail>
    {
        public LantavoFileDetail()
        {
            this.PageDetails = new List<LantavoPageDetail>();
        }

        [DataMember]
        public long Id { get; set; }

        [DataMember]
        public string HashCode { get; set; }

        [DataMember]
        public string OriginalFileName { get; set; }

        [DataMember]
        public string FilePoolFileName { get; set; }

        [DataMember]
        public DateTime FilePoolFileLastModified { get; set; }

        [DataMember]
        public long FileSizeInBytes { get; set; }

        [DataMember]
        public LantavoFileType FileType { get; set; }

        [DataMember]
        public LantavoImageDataFormat ImageDataFormat { get; set; }

        [DataMember]
        public string DownloadFilePath { get; set; }

        [DataMember]
        public bool DownloadingSourceFile { get; set; }

        [DataMember]
        public Guid UploaderClientId { get; set; }

        /// <summary>
        /// Where the source file is kept.
        /// </summary>
        [DataMember]
        public LantavoFileLocationType LocationType { get; set; }

        [DataMember]
        public virtual ICollection<LantavoPageDetail> PageDetails { get; set; }

        public override IEnumerable<string> NonParentNavigationPropertyNamesWithoutFileDetail
        {
            get { return new[] { nameof(this.PageDetails) }; }
        }

        protected override IEnumerable<string> ParentNavigationPropertyNames
        {
            get { return new string[0]; }
        }

        public int TotalNumberOfPages
        {
            get { return this.PageDetails?.Count ?? 0; }
        }

        public bool IsRaster
        {
            get { return this.FileType == LantavoFileType.Raster || this.FileType == LantavoFileType.Tiff || this.FileType == LantavoFileType.TiffInMemory || this.FileType == LantavoFileType.EpsRaster || this.FileType == LantavoFileType.EmfRaster || this.FileType == LantavoFileType.PixelBasedFile; }
        }

        public bool IsVector
        {
            get { return this.FileType == LantavoFileType.Pdf || this.FileType == LantavoFileType.PsPdf || this.FileType == LantavoFileType.Ps || this.FileType == LantavoFileType.Eps || this.FileType == LantavoFileType.Hpgl || this.FileType == LantavoFileType.HpglPlt || this.FileType == LantavoFileType.Dwf; }
        }

        /// <summary>
        /// The details of the page with index <paramref name="pageIndex"/>, or null.
        /// </summary>
        public LantavoPageDetail GetPageDetailByIndex(int pageIndex)
        {
            return this.PageDetails?.FirstOrDefault(x => x.PageIndex == pageIndex);
        }
    }
}
