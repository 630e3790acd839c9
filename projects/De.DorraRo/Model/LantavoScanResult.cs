namespace De.DorraRo.Model
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Result of a scan: the file and its size.
    /// </summary>
    [DataContract]
    public class LantavoScanResult
    {
        [DataMember]
        public bool ScanSuccessful { get; set; }

        [DataMember]
        public string FullFileName { get; set; }

        [DataMember]
        public long FileSize { get; set; }
    }
}
