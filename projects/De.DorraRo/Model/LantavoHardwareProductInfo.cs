namespace De.DorraRo.Model
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Product data of a printer or of one of its parts.
    /// </summary>
    [DataContract]
    public class LantavoHardwareProductInfo
    {
        [DataMember]
        public string ProductName { get; set; }

        [DataMember]
        public string ProductNumber { get; set; }

        [DataMember]
        public string SerialNumber { get; set; }
    }
}
