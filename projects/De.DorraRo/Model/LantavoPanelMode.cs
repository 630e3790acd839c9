namespace De.DorraRo.Model
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// How an area wider or longer than the media is split into panels.
    /// </summary>
    [DataContract]
    public enum LantavoPanelMode
    {
        [EnumMember]
        Auto,
        [EnumMember]
        Crop,
    }
}
