namespace De.DorraRo.Model
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Image file formats of raster files.
    /// </summary>
    [DataContract]
    public enum LantavoImageDataFormat
    {
        [EnumMember]
        Unknown,
        [EnumMember]
        Bmp,
        [EnumMember]
        Gif,
        [EnumMember]
        Iff,
        [EnumMember]
        Jpeg2000,
        [EnumMember]
        Jpg,
        [EnumMember]
        Ldf,
        [EnumMember]
        Pcd,
        [EnumMember]
        Pcx,
        [EnumMember]
        Png,
        [EnumMember]
        Tga,
        [EnumMember]
        Tif,
        [EnumMember]
        TifMultipage,
    }
}
