using System.Runtime.Serialization;

namespace De.DorraRo.Model
{
    /// <summary>
    /// How the image data of an output file is compressed.
    /// </summary>
    [DataContract]
    public enum LantavoFileCompressionMethod
    {
        [EnumMember]
        None = 0,
        [EnumMember]
        Rle = 1,
        [EnumMember]
        Group4 = 2,
        [EnumMember]
        Jpeg = 3,
        [EnumMember]
        Zlib = 4,
    }
}
