namespace De.DorraRo.Model
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Activities a printer reports (bidi).
    /// </summary>
    [DataContract]
    [Flags]
    public enum LantavoPrinterActivities
    {
        [EnumMember]
        None = 0,

        [EnumMember]
        Buzzy = 1 << 0,

        [EnumMember]
        DataInput = 1 << 1,

        [EnumMember]
        InputSlot = 1 << 2,

        [EnumMember]
        MechanicalProcess = 1 << 3,

        [EnumMember]
        PrintEngineAsleep = 1 << 4,

        [EnumMember]
        RunningCalibration = 1 << 5,

        [EnumMember]
        Unknown = 1 << 6,

        [EnumMember]
        UserInteractionRequested = 1 << 7,

        [EnumMember]
        WaitingForUserConfirmationForPrintCompletion = 1 << 8,

        [EnumMember]
        WritingFlashRom = 1 << 9
    }
}
