namespace De.DorraRo
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Power state of a printer.
    /// </summary>
    [DataContract]
    public enum LantavoPrinterPowerState
    {
        [EnumMember]
        None = 0,

        [EnumMember]
        Unknown = 1,

        [EnumMember]
        Cold = 2,

        [EnumMember]
        ColdSleep = 3,

        [EnumMember]
        Idle = 4,

        /// <summary>
        /// The client's name for the awake printer it asks for: the same as <see cref="Idle"/>.
        /// </summary>
        Normal = Idle,

        /// <summary>
        /// The client's name for the sleeping printer it wakes: the server's warm sleep, <see cref="Warm"/>.
        /// </summary>
        PowerSaveMode = Warm,

        [EnumMember]
        Warm = 7,

        [EnumMember]
        WarmSleep = 8
    }
}
