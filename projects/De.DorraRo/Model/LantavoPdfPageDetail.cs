namespace De.DorraRo.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// Details of a page of a PDF file.
    /// </summary>
    [DataContract(IsReference = true)]
    public class LantavoPdfPageDetail : LantavoPageDetail
    {
        public LantavoPdfPageDetail()
        {
            this.Fonts = new TrackableCollection<LantavoFont>();
        }

        /// <summary>
        /// The fonts of the page and what replaced them.
        /// </summary>
        [DataMember]
        public TrackableCollection<LantavoFont> Fonts { get; set; }
    }
}
