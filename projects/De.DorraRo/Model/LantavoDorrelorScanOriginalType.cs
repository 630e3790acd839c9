namespace De.DorraRo.Model
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Kind of original a Dorrelor scanner is set up for.
    /// </summary>
    [DataContract]
    public enum LantavoDorrelorScanOriginalType
    {
        [EnumMember]
        None = 0,

        [EnumMember]
        Auto = 1,

        [EnumMember]
        Text = 2,

        [EnumMember]
        Photo = 3,

        [EnumMember]
        TextPhoto = 4,

        [EnumMember]
        Picture = 5,

        [EnumMember]
        TextPicture = 6,

        [EnumMember]
        Line = 7,

        [EnumMember]
        Magazine = 8
    }
}
