namespace De.DorraRo.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// Details of a page of a PostScript file.
    /// </summary>
    [DataContract(IsReference = true)]
    public class LantavoPostscriptPageDetail : LantavoPageDetail
    {
        public LantavoPostscriptPageDetail()
        {
            this.DocumentSize = new LantavoMillimeterRectangle();
            this.Fonts = new TrackableCollection<LantavoFont>();
        }

        /// <summary>
        /// The document size in mm.
        /// </summary>
        [DataMember]
        public LantavoMillimeterRectangle DocumentSize { get; set; }

        /// <summary>
        /// The fonts of the page and what replaced them.
        /// </summary>
        [DataMember]
        public TrackableCollection<LantavoFont> Fonts { get; set; }
    }
}
