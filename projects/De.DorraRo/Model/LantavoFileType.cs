namespace De.DorraRo.Model
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Type of a print file as detected by the size detection.
    /// </summary>
    [DataContract]
    public enum LantavoFileType
    {
        [EnumMember]
        Unknown,
        [EnumMember]
        Invalid,
        [EnumMember]
        Corrupt,
        [EnumMember]
        Raster,
        [EnumMember]
        Tiff,
        [EnumMember]
        TiffInMemory,
        [EnumMember]
        Pdf,
        [EnumMember]
        PdfRendered,
        [EnumMember]
        PsPdf,
        [EnumMember]
        Ps,
        PostScript = Ps,
        [EnumMember]
        Eps,
        [EnumMember]
        EpsRaster,
        [EnumMember]
        Hpgl,
        [EnumMember]
        HpglPlt,
        [EnumMember]
        Dwf,
        [EnumMember]
        EmfId,
        [EnumMember]
        EmfRaster,
        [EnumMember]
        Html,
        [EnumMember]
        Dithered,
        [EnumMember]
        Template,
        [EnumMember]
        PixelBasedFile,
        [EnumMember]
        ProFile,
        [EnumMember]
        RedCord,
        [EnumMember]
        FaxFile,
        [EnumMember]
        AudioFile,
        [EnumMember]
        FixedAudioFile,
        [EnumMember]
        FileException,
    }
}
