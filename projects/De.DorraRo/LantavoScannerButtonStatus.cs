namespace De.DorraRo
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// State of the scan button of a scanner.
    /// </summary>
    [DataContract]
    public enum LantavoScannerButtonStatus
    {
        [EnumMember]
        None = 0,

        [EnumMember]
        ScanRequest = 1,

        [EnumMember]
        Unknown = 2
    }
}
