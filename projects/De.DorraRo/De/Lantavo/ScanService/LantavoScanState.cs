namespace De.Lantavo.ScanService
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// State of a scan service.
    /// </summary>
    [DataContract]
    public enum LantavoScanState
    {
        [EnumMember]
        Idle = 0,

        [EnumMember]
        Scanning = 1,

        [EnumMember]
        ReadyToSend = 2,

        [EnumMember]
        Finished = 3,

        [EnumMember]
        Error = 4
    }
}
