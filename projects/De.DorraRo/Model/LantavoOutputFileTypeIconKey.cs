using System.Runtime.Serialization;

namespace De.DorraRo.Model
{
    /// <summary>
    /// The icon shown for a file-format output preset.
    /// </summary>
    [DataContract]
    public enum LantavoOutputFileTypeIconKey
    {
        [EnumMember]
        LC = 0,
        [EnumMember]
        File_Pdf = 1,
        [EnumMember]
        File_PdfA = 2,
        [EnumMember]
        File_Tiff = 3,
        [EnumMember]
        File_JPEG = 4,
        [EnumMember]
        File_Dwf = 5,
        [EnumMember]
        File_Cal = 6,
    }
}
