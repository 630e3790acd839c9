namespace De.DorraRo.FileSystem
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// The type of a network share (the STYPE values).
    /// </summary>
    [DataContract]
    [Flags]
    public enum LantavoShareType : uint
    {
        [EnumMember]
        Printer = 1,
        [EnumMember]
        Device = 2,
        [EnumMember]
        Ipc = 3,
        [EnumMember]
        Special = 0x80000000
    }
}
