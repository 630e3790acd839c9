namespace De.DorraRo.Model
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// State of the bidirectional connection to a printer.
    /// </summary>
    [DataContract]
    public enum LantavoBidiState
    {
        [EnumMember]
        Unknown = 0,

        [EnumMember]
        Offline = 1,

        [EnumMember]
        Online = 2,

        [EnumMember]
        BidiOnUnresponsive = 3
    }
}
