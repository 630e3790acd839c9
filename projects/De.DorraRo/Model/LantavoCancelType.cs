namespace De.DorraRo.Model
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// How a running print job is canceled.
    /// </summary>
    [DataContract]
    public enum LantavoCancelType
    {
        [EnumMember]
        Hard,
        [EnumMember]
        SoftCancel,
        [EnumMember]
        SystemRestart,
        [EnumMember]
        UserInterrupt,
    }
}
