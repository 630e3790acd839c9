using System.Runtime.Serialization;

namespace De.DorraRo.Model
{
    /// <summary>
    /// The file format a scan is written in.
    /// </summary>
    [DataContract]
    public enum LantavoImageDataOutputFormat
    {
        [EnumMember]
        Tiff = 0,
        [EnumMember]
        Jpeg = 1,
        [EnumMember]
        Pdf15 = 2,
        [EnumMember]
        Pdf15Pdfa = 3,
        [EnumMember]
        Dwf = 4,
        [EnumMember]
        Calg4 = 5,
    }
}
