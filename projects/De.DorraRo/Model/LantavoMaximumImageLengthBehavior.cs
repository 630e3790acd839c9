namespace De.DorraRo.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// What happens to a print that is longer than the maximum image length of the host printer.
    /// </summary>
    [DataContract]
    public enum LantavoMaximumImageLengthBehavior
    {
        [EnumMember]
        Default = 0,

        [EnumMember]
        SkipPrint = 1,

        [EnumMember]
        AutoScale = 2,

        [EnumMember]
        CompletePrint = 3,

        [EnumMember]
        StopPrinter = 4,

        [EnumMember]
        DisableByJobStatus = 5
    }
}
