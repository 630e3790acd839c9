namespace De.DorraRo.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// How the media size of a print on the host printer is chosen.
    /// </summary>
    [DataContract]
    public enum LantavoHostPrinterMediaSizeMode
    {
        [EnumMember]
        Minimal = 0,

        [EnumMember]
        AutoFeeder = 1,

        [EnumMember]
        FittingMedia = 2,

        [EnumMember]
        ManualSelection = 3
    }
}
