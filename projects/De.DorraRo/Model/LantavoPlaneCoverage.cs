namespace De.DorraRo.Model
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Ink coverage of one colour plane.
    /// </summary>
    [DataContract]
    public class LantavoPlaneCoverage
    {
        [DataMember]
        public long Id { get; set; }

        [DataMember]
        public LantavoColorantColor PlaneColor { get; set; }

        [DataMember]
        public double Coverage { get; set; }

        public LantavoPlaneCoverage()
        {
        }

        public LantavoPlaneCoverage(LantavoColorantColor planeColor, double coverage)
        {
            this.PlaneColor = planeColor;
            this.Coverage = coverage;
        }
    }
}
