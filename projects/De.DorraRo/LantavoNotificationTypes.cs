namespace De.DorraRo
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// The printer and job events a notification can be sent for; combinable.
    /// </summary>
    [DataContract]
    [Flags]
    public enum LantavoNotificationTypes
    {
        [EnumMember]
        None = 0,
        [EnumMember]
        JobReceived = 1 << 0,
        [EnumMember]
        JobCreated = 1 << 1,
        [EnumMember]
        JobCompleted = 1 << 2,
        [EnumMember]
        JobDone = 1 << 3,
        [EnumMember]
        JobError = 1 << 4,
        [EnumMember]
        JobFailed = 1 << 5,
        [EnumMember]
        PaperEmpty = 1 << 6,
        [EnumMember]
        PaperJam = 1 << 7,
        [EnumMember]
        FeederEmpty = 1 << 8,
        [EnumMember]
        ChangedOutputTray = 1 << 9,
        [EnumMember]
        TonerLow = 1 << 10,
        [EnumMember]
        TonerNearlyEmpty = 1 << 11,
        [EnumMember]
        TonerEmpty = 1 << 12,
        [EnumMember]
        TonerPreheating = 1 << 13,
        [EnumMember]
        WasteFull = 1 << 14,
        [EnumMember]
        WebNearEnd = 1 << 15,
        [EnumMember]
        WebCleanerPreheating = 1 << 16,
        [EnumMember]
        ServiceCallRequired = 1 << 17,
        [EnumMember]
        MaintenanceReport = 1 << 18,
        [EnumMember]
        MaintenanceComplete = 1 << 19,
        [EnumMember]
        MeterReport = 1 << 20,
        [EnumMember]
        GeneralError = 1 << 21,
        [EnumMember]
        GeneralErrorNotification = 1 << 22,
        [EnumMember]
        MeteredEmailSending = 1 << 23,
        [EnumMember]
        MaskValidation = 1 << 30,
        [EnumMember]
        JobNotifications = JobReceived | JobCreated | JobCompleted | JobDone | JobError | JobFailed,
        [EnumMember]
        EVERYTHING = (1 << 24) - 1 | MaskValidation
    }
}
