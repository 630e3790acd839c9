namespace De.DorraRo
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// The fields a mailbox type needs to be set up.
    /// </summary>
    [DataContract]
    [Flags]
    public enum MidaNorSetupFields
    {
        [EnumMember]
        None = 0,
        [EnumMember]
        UserName = 1,
        [EnumMember]
        Password = 2,
        [EnumMember]
        Port = 4,
    }
}
