namespace De.DorraRo.Model
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Describes a printer model.
    /// </summary>
    [DataContract]
    public class LantavoPrinterDescription
    {
        [DataMember]
        public string DisplayName { get; set; }

        [DataMember]
        public bool SupportsColor { get; set; }
    }
}
