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
    }
}
