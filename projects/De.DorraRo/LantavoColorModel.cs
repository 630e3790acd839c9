namespace De.DorraRo
{
    using System.Runtime.Serialization;

    /// <summary>
    /// The colour model of the image data a scanner delivers.
    /// </summary>
    [DataContract]
    public enum LantavoColorModel
    {
        [EnumMember]
        BlackAndWhite = 0,

        [EnumMember]
        GrayScale = 1,

        [EnumMember]
        Rgb = 2
    }
}
