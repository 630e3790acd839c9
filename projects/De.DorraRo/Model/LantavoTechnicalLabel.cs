namespace De.DorraRo.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// The technical label printed beside a job: which fields, where, and whether at all.
    /// </summary>
    [DataContract]
    public class LantavoTechnicalLabel
    {
        [DataMember]
        public bool UseLabel { get; set; }

        [DataMember]
        public LantavoTechnicalLabelFields LabelFields { get; set; }

        [DataMember]
        public LantavoLabelPosition Position { get; set; }
    }
}
