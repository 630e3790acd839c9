namespace De.Lantavo.Client.RichClient
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// The layout mode of the rich client's user interface.
    /// </summary>
    [DataContract]
    public enum LantavoUserInterfaceMode
    {
        [EnumMember]
        Undefined,
        [EnumMember]
        Normal,
        [EnumMember]
        Extended,
        [EnumMember]
        SingleJob
    }
}
