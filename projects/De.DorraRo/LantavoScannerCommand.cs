namespace De.DorraRo
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Commands that are sent to a scanner.
    /// </summary>
    [DataContract]
    public enum LantavoScannerCommand
    {
        [EnumMember]
        None = 0,

        [EnumMember]
        Init = 1,

        [EnumMember]
        InitScanner = 2,

        [EnumMember]
        LightNormalization = 3,

        [EnumMember]
        ReadScannerStatus = 4,

        [EnumMember]
        Reset = 5,

        [EnumMember]
        ResetScanner = 6,

        [EnumMember]
        SetScannerWidthDetection = 7,

        [EnumMember]
        Status = 8,

        [EnumMember]
        Stop = 9,

        [EnumMember]
        StopScanner = 10,

        [EnumMember]
        Update = 11
    }
}
