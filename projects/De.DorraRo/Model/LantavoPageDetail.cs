namespace De.DorraRo.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// What the size detection found about one page of a file.
    /// </summary>
    [DataContract(IsReference = true)]
    [KnownType(typeof(LantavoRasterPageDetail))]
    [KnownType(typeof(LantavoPdfPageDetail))]
    [KnownType(typeof(LantavoPostscriptPageDetail))]
    [KnownType(typeof(LantavoHpglPageDetail))]
    [KnownType(typeof(LantavoDwfPageDetail))]
    public class LantavoPageDetail
    {
        [DataMember]
        public long Id { get; set; }

        [DataMember]
        public virtual LantavoFileDetail FileDetail { get; set; }

        [DataMember]
        public int PageIndex { get; set; }

        [DataMember]
        public string Title { get; set; }

        [DataMember]
        public int Copies { get; set; }

        [DataMember]
        public double Coverage { get; set; }

        [DataMember]
        public string PreviewImageFile { get; set; }

        [DataMember]
        public string ScanPassCache { get; set; }

        public LantavoPageDetail()
        {
            this.Size = new LantavoMillimeterSize();
            this.InkedArea = new LantavoMillimeterRectangle();
            this.ColorSpaceInfos = new TrackableCollection<LantavoColorSpaceInfo>();
        }

        /// <summary>
        /// The colour mode the detection found (Undefined when it was not detected).
        /// </summary>
        [DataMember]
        public LantavoColorMode ColorMode { get; set; }

        /// <summary>
        /// The page size in mm.
        /// </summary>
        [DataMember]
        public LantavoMillimeterSize Size { get; set; }

        /// <summary>
        /// The inked area of the page in mm.
        /// </summary>
        [DataMember]
        public LantavoMillimeterRectangle InkedArea { get; set; }

        /// <summary>
        /// The corner where the page's legend is.
        /// </summary>
        [DataMember]
        public LantavoCorner LegendLocation { get; set; }

        /// <summary>
        /// The colour spaces the page uses.
        /// </summary>
        [DataMember]
        public TrackableCollection<LantavoColorSpaceInfo> ColorSpaceInfos { get; set; }

        /// <summary>
        /// The error the graphics engine reported for the page, if any.
        /// </summary>
        [DataMember]
        public LantavoPageGraphicsEngineError PageGraphicsEngineError { get; set; }

        /// <summary>
        /// Runs <paramref name="action"/> with this detail detached from its file detail (so only the page travels) and
        /// its index in the file detail's pages (-1 without one); the file detail is attached again afterwards.
        /// </summary>
        public void ExecuteWithoutParent(System.Action<LantavoPageDetail, int> action)
        {
            var fileDetail = this.FileDetail;
            var index = fileDetail?.PageDetails == null ? -1 : System.Linq.Enumerable.ToList(fileDetail.PageDetails).IndexOf(this);
            this.FileDetail = null;
            try
            {
                action(this, index);
            }
            finally
            {
                this.FileDetail = fileDetail;
            }
        }

        /// <summary>
        /// Takes the detected values of another detail of the same page; values that detail leaves unset stay.
        /// </summary>
        public void Merge(LantavoPageDetail other)
        {
            if (other == null || ReferenceEquals(other, this)) return;
            this.Title = string.IsNullOrEmpty(other.Title) ? this.Title : other.Title;
            this.Copies = other.Copies != 0 ? other.Copies : this.Copies;
            this.Coverage = other.Coverage != 0 ? other.Coverage : this.Coverage;
            this.PreviewImageFile = string.IsNullOrEmpty(other.PreviewImageFile) ? this.PreviewImageFile : other.PreviewImageFile;
            this.ScanPassCache = string.IsNullOrEmpty(other.ScanPassCache) ? this.ScanPassCache : other.ScanPassCache;
            this.ColorMode = other.ColorMode != LantavoColorMode.Undefined ? other.ColorMode : this.ColorMode;
            this.Size = other.Size ?? this.Size;
            this.InkedArea = other.InkedArea ?? this.InkedArea;
            this.LegendLocation = other.LegendLocation;
            this.ColorSpaceInfos = other.ColorSpaceInfos ?? this.ColorSpaceInfos;
            this.PageGraphicsEngineError = other.PageGraphicsEngineError ?? this.PageGraphicsEngineError;
        }
    }
}
