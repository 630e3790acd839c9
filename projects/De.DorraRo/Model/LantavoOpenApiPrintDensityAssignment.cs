namespace De.DorraRo.Model
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Density values (K, C, M, Y) of one density mode of an OpenApi printer.
    /// </summary>
    [DataContract]
    public class LantavoOpenApiPrintDensityAssignment
    {
        [DataMember]
        public int Mode { get; set; }

        [DataMember]
        public short ValueK { get; set; }

        [DataMember]
        public short ValueC { get; set; }

        [DataMember]
        public short ValueM { get; set; }

        [DataMember]
        public short ValueY { get; set; }
    }
}
