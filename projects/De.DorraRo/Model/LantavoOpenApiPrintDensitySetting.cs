namespace De.DorraRo.Model
{
    using System;
    using System.Collections.ObjectModel;
    using System.Runtime.Serialization;

    /// <summary>
    /// Print density modes of an OpenApi printer and the active one.
    /// </summary>
    [DataContract]
    public class LantavoOpenApiPrintDensitySetting
    {
        [DataMember]
        public int ActiveDensity { get; set; }

        [DataMember]
        public Collection<LantavoOpenApiPrintDensityAssignment> Density { get; set; }
    }
}
