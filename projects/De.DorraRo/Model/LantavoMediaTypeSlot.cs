namespace De.DorraRo.Model
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// A media type slot of a printer.
    /// </summary>
    [DataContract]
    public class LantavoMediaTypeSlot
    {
        [DataMember]
        public int SlotNumber { get; set; }

        [DataMember]
        public int MediaType { get; set; }
    }
}
