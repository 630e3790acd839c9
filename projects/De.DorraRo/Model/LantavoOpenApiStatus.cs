namespace De.DorraRo.Model
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Status of an OpenApi printer.
    /// </summary>
    [DataContract]
    public class LantavoOpenApiStatus
    {
        [DataMember]
        public int Status { get; set; }

        [DataMember]
        public int CodeError { get; set; }

        [DataMember]
        public int CodePaperJam { get; set; }

        [DataMember]
        public int CodeDoorOpen { get; set; }

        [DataMember]
        public int PrintDensityRange { get; set; }

        [DataMember]
        public double MaximumMediaAdjustment { get; set; }

        [DataMember]
        public LantavoOpenApiSpecialFunction SpecialFunctionAvailable { get; set; }
    }
}
