using System;
using System.Runtime.Serialization;

namespace De.DorraRo.Model
{
    /// <summary>
    /// The events a notification e-mail can be sent for: seven machine events, three job events
    /// and two metered reports (see the masks). The server names some events after what triggers
    /// them; these aliases name the same flags.
    /// </summary>
    [Flags]
    [DataContract]
    public enum LantavoNotificationTypes
    {
        [EnumMember]
        None = 0,

        /// <summary>A feeder has run out of paper.</summary>
        [EnumMember]
        PaperEmpty = 1 << 0,
        FeederEmpty = PaperEmpty,

        [EnumMember]
        PaperJam = 1 << 1,

        [EnumMember]
        TonerEmpty = 1 << 2,

        /// <summary>A toner cartridge warns (low, preheating).</summary>
        [EnumMember]
        TonerNearlyEmpty = 1 << 3,
        TonerLow = TonerNearlyEmpty,
        TonerPreheating = TonerNearlyEmpty,

        [EnumMember]
        WasteFull = 1 << 4,

        /// <summary>A job has been received.</summary>
        [EnumMember]
        JobReceived = 1 << 5,
        JobCreated = JobReceived,

        /// <summary>A job has been printed.</summary>
        [EnumMember]
        JobDone = 1 << 6,
        JobCompleted = JobDone,

        /// <summary>A job has failed.</summary>
        [EnumMember]
        JobError = 1 << 7,
        JobFailed = JobError,

        /// <summary>The periodic meter report.</summary>
        [EnumMember]
        MeterReport = 1 << 8,
        MeteredEmailSending = MeterReport,

        /// <summary>The report after a number of printed pages (maintenance interval).</summary>
        [EnumMember]
        MaintenanceReport = 1 << 9,
        MaintenanceComplete = MaintenanceReport,

        /// <summary>The web (cleaner) of the printer warns.</summary>
        [EnumMember]
        WebNearEnd = 1 << 10,
        WebCleanerPreheating = WebNearEnd,

        /// <summary>The printer reports an error (including a service call).</summary>
        [EnumMember]
        GeneralError = 1 << 11,
        GeneralErrorNotification = GeneralError,
        ServiceCallRequired = GeneralError,
        ChangedOutputTray = GeneralError,

        /// <summary>The job events.</summary>
        JobNotifications = JobReceived | JobDone | JobError,

        /// <summary>The metered reports, which are sent by schedule or counter rather than by an event.</summary>
        MaskValidation = MeterReport | MaintenanceReport,

        /// <summary>Every event.</summary>
        EVERYTHING = (1 << 12) - 1,
    }
}
