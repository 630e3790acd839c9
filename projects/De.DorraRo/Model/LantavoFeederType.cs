namespace De.DorraRo.Model
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Kind of paper feeder of a printer. As a job area's request, None (also named Auto) asks for no kind: any feeder serves.
    /// </summary>
    [DataContract]
    public enum LantavoFeederType
    {
        [EnumMember]
        None = 0,

        Auto = None,

        [EnumMember]
        Automatic = 2,

        [EnumMember]
        Bypass = 3,

        [EnumMember]
        BypassFeeder = 4,

        [EnumMember]
        Custom = 5,

        [EnumMember]
        CutSheet = 6,

        [EnumMember]
        Cutter = 7,

        [EnumMember]
        MANUAL_FEED_SLOT = 8,

        [EnumMember]
        MainFeeder = 9,

        [EnumMember]
        Manual = 10,

        [EnumMember]
        Mixed = 11,

        [EnumMember]
        Other = 12,

        [EnumMember]
        Roll = 13,

        [EnumMember]
        RollFeeder = 14,

        [EnumMember]
        Sheet = 15,

        [EnumMember]
        Tray = 16
    }
}
