namespace De.DorraRo.Model
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Why a job or job object waits instead of printing.
    /// </summary>
    [Flags]
    [DataContract]
    public enum LantavoWaitingReasons
    {
        [EnumMember]
        None = 0,
        [EnumMember]
        PrinterErrorOrUnavailable = 1,
        [EnumMember]
        PrinterPaused = 1 << 1,
        [EnumMember]
        PrinterInConfiguration = 1 << 2,
        [EnumMember]
        PrinterHoldsJob = 1 << 3,
        [EnumMember]
        PrinterHasNoFolder = 1 << 4,
        [EnumMember]
        PrinterImageLengthExceeded = 1 << 5,
        [EnumMember]
        NoMatchingMediaLoaded = 1 << 6,
        [EnumMember]
        NoMediaSizeFound = 1 << 7,
        [EnumMember]
        RequestedMediaNotAvailable = 1 << 8,
        [EnumMember]
        RequestedMediaNotLoaded = 1 << 9,
        [EnumMember]
        BeyondWastageLimit = 1 << 10,
        [EnumMember]
        WaitingForSecurityRelease = 1 << 11,
        [EnumMember]
        WaitingReasonSecurePrintPolicyProhibit = 1 << 12,
        [EnumMember]
        WaitingReasonSecurePrintNotExpected = 1 << 13,
        [EnumMember]
        WaitingReasonSecurePrintUser = 1 << 14,
        [EnumMember]
        WaitingReasonUnknown = 1 << 15,
        [EnumMember]
        SuspendedDueToCosts = 1 << 16,
    }
}
