namespace De.DorraRo.Model
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Print speed of an OpenApi printer for one media type.
    /// </summary>
    [DataContract]
    public class LantavoOpenApiPrintSpeedEntry
    {
        [DataMember]
        public int MediaType { get; set; }

        [DataMember]
        public int ColorSpeed { get; set; }

        [DataMember]
        public int MonoSpeed { get; set; }
    }
}
