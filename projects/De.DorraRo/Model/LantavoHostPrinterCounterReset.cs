namespace De.DorraRo.Model
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// How the counters of the host printer are reset.
    /// </summary>
    [DataContract]
    public enum LantavoHostPrinterCounterReset
    {
        [EnumMember]
        SetToGiven = 0,

        [EnumMember]
        SetToZero = 1
    }
}
