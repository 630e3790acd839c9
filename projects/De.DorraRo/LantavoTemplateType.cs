namespace De.DorraRo
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Kind of a job template, and which template a client requests.
    /// </summary>
    [DataContract]
    public enum LantavoTemplateType
    {
        [EnumMember]
        None,
        LantavoNone = None,
        [EnumMember]
        Default,
        DeviceDefault = Default,
        [EnumMember]
        ClientDefault,
        [EnumMember]
        Specified,
        Specific = Specified,
        [EnumMember]
        SelectedByServer,
        [EnumMember]
        Last,
        LastUsed = Last,
        [EnumMember]
        UserTemplate,
        [EnumMember]
        RemoteScanTemplate,
        [EnumMember]
        RemoteOrLocal,
        [EnumMember]
        Template,
        [EnumMember]
        Job,
        [EnumMember]
        Preset,
        [EnumMember]
        Sheet,
        [EnumMember]
        Head,
    }
}
