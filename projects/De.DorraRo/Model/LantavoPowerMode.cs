namespace De.DorraRo.Model
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Power mode of the machine the server runs on.
    /// </summary>
    [DataContract]
    public enum LantavoPowerMode
    {
        [EnumMember]
        Unknown = 0,

        [EnumMember]
        Resume = 1,

        [EnumMember]
        Suspend = 2,

        [EnumMember]
        StatusChange = 3
    }
}
