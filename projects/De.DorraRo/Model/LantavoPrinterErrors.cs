namespace De.DorraRo.Model
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Errors a printer reports (bidi).
    /// </summary>
    [DataContract]
    [Flags]
    public enum LantavoPrinterErrors
    {
        [EnumMember]
        None = 0,

        /// <summary>Same as None.</summary>
        NONE = None,

        [EnumMember]
        CounterMismatch = 1 << 0,

        [EnumMember]
        DEVICE_DRIVER_COMMUNICATION_ERROR_OR_INTERNAL_ERROR_B = 1 << 1,

        [EnumMember]
        RENEW_PM_SP_DEVICE_DRIVER_COMMUNICATION_ERROR_OR_INTERNAL_ERROR_A = 1 << 2,

        [EnumMember]
        RENEW_PM_SP_ON_OFF_DEVICE_DRIVER_COMMUNICATION_ERROR_OR_INTERNAL_ERROR_A = 1 << 3,

        [EnumMember]
        SERVICECALL = 1 << 4,

        [EnumMember]
        Unknown = 1 << 5
    }
}
