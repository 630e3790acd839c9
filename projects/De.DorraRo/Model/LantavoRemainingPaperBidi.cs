namespace De.DorraRo.Model
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Paper left in a feeder.
    /// </summary>
    [DataContract]
    public class LantavoRemainingPaperBidi
    {
        [DataMember]
        public double Capacity { get; set; }

        [DataMember]
        public LantavoFeederUnit Unit { get; set; }

        [DataMember]
        public double Value { get; set; }
    }
}
