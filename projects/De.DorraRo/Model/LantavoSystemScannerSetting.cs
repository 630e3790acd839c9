namespace De.DorraRo.Model
{
    using System;
    using System.Runtime.Serialization;
    using De.DorraRo;

    /// <summary>
    /// Scanner settings of the system.
    /// </summary>
    [DataContract]
    public class LantavoSystemScannerSetting
    {
        [DataMember]
        public long CurrentScannerId { get; set; }

        [DataMember]
        public LantavoScanSpeed ScanSpeed { get; set; }

        [DataMember]
        public bool StartButtonEnabled { get; set; }
    }
}
