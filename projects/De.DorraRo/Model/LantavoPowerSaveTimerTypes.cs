namespace De.DorraRo.Model
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Timers that put the printer to power save.
    /// </summary>
    [DataContract]
    [Flags]
    public enum LantavoPowerSaveTimerTypes
    {
        [EnumMember]
        None = 0,

        [EnumMember]
        Idle = 1 << 0,

        [EnumMember]
        UpDown = 1 << 1
    }
}
