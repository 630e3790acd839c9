namespace De.DorraRo.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// Names of a scanner model: the device name of its driver, vendor, model and display name.
    /// </summary>
    [DataContract]
    public class LantavoScannerDescription
    {
        [DataMember]
        public string DeviceName { get; set; }

        [DataMember]
        public string Vendor { get; set; }

        [DataMember]
        public string Model { get; set; }

        [DataMember]
        public string DisplayName { get; set; }
    }
}
