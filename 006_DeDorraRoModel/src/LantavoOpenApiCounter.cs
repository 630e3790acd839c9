namespace De.DorraRo.Model
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// One counter of an OpenApi printer.
    /// </summary>
    [DataContract]
    public class LantavoOpenApiCounter
    {
        [DataMember]
        public double Value { get; set; }

        [DataMember]
        public long Unit { get; set; }
    }
}
