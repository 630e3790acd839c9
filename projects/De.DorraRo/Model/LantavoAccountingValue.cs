namespace De.DorraRo.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// The value a job carries for one accounting field (tag).
    /// </summary>
    [DataContract]
    public class LantavoAccountingValue
    {
        [DataMember]
        public long Id { get; set; }

        [DataMember]
        public int TagId { get; set; }

        [DataMember]
        public string Value { get; set; }
    }
}
