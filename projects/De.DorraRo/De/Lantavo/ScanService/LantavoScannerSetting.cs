namespace De.Lantavo.ScanService
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Settings that are sent to a scan service.
    /// </summary>
    [DataContract]
    public class LantavoScannerSetting
    {
        [DataMember]
        public string DisplayName { get; set; }
    }
}
