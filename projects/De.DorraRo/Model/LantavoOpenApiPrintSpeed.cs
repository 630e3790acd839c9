namespace De.DorraRo.Model
{
    using System;
    using System.Collections.ObjectModel;
    using System.Runtime.Serialization;

    /// <summary>
    /// Print speeds of an OpenApi printer.
    /// </summary>
    [DataContract]
    public class LantavoOpenApiPrintSpeed
    {
        [DataMember]
        public double PageGap { get; set; }

        [DataMember]
        public int ColorDepthChangeTime { get; set; }

        [DataMember]
        public int FeederChangeTime { get; set; }

        [DataMember]
        public Collection<LantavoOpenApiPrintSpeedEntry> PrintSpeed { get; set; }
    }
}
