namespace De.DorraRo
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Status a scanner reports: document, hardware and button state, firmware and serial number.
    /// </summary>
    [DataContract]
    public class LantavoScannerStatus
    {
        [DataMember]
        public LantavoScannerDocumentStatus DocumentStatus { get; set; }

        [DataMember]
        public LantavoScannerHardwareStatus HardwareStatus { get; set; }

        [DataMember]
        public LantavoScannerButtonStatus ButtonStatus { get; set; }

        [DataMember]
        public string FirmwareVersion { get; set; }

        [DataMember]
        public string SerialNumber { get; set; }
    }
}
