namespace De.DorraRo.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// An accounting field (tag), e.g. project or department; its items are the values to choose from.
    /// </summary>
    [DataContract(IsReference = true)]
    public class LantavoAccountingTag
    {
        [DataMember]
        public int Id { get; set; }

        [DataMember]
        public string DisplayName { get; set; }
    }
}
