namespace De.DorraRo.Model
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// The outcome of applying a system setting.
    /// </summary>
    [DataContract]
    public enum LantavoSystemSettingResult
    {
        [EnumMember]
        Success,
        [EnumMember]
        InvalidNetworkAddress,
        [EnumMember]
        OtherFailure
    }
}
