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

        /// <summary>
        /// The unit code of the counter (0 metre, 1 decimetre, 2 square metre, 3 square decimetre, 4 number, 8 feet,
        /// 9 square feet).
        /// </summary>
        [DataMember]
        public long Unit { get; set; }

        /// <summary>
        /// The unit of <see cref="Unit"/>'s code.
        /// </summary>
        public LantavoOpenApiCounterUnitInfo UnitInfo
        {
            get { return new LantavoOpenApiCounterUnitInfo(this.Unit); }
        }
    }
}
