namespace De.DorraRo
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Hardware state of a scanner.
    /// </summary>
    [DataContract]
    public enum LantavoScannerHardwareStatus
    {
        [EnumMember]
        Unknown = 0,

        [EnumMember]
        Undefined = 1,

        [EnumMember]
        BecomingReady = 2,

        [EnumMember]
        BlockedDocumenttooThickOrTooManyDocuments = 3,

        [EnumMember]
        Busy = 4,

        [EnumMember]
        DoorOpen = 5,

        [EnumMember]
        Error = 6,

        [EnumMember]
        NotAvailable = 7,

        [EnumMember]
        NotInWorkableState = 8,

        [EnumMember]
        Ok = Ready,

        [EnumMember]
        PaperJam = 10,

        [EnumMember]
        PowerDown = 11,

        [EnumMember]
        Ready = 12
    }
}
