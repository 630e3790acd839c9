namespace De.DorraRo.Model
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Settings of an OpenApi printer.
    /// </summary>
    [DataContract]
    public class LantavoOpenApiSetting
    {
        [DataMember]
        public bool SecureFileShredding { get; set; }

        [DataMember]
        public bool SmartSpeedPrinting { get; set; }

        [DataMember]
        public LantavoOpenApiPrintDensitySetting PrintDensityCopy { get; set; }

        [DataMember]
        public LantavoOpenApiPrintDensitySetting PrintDensityRip { get; set; }
    }
}
