namespace De.DorraRo.Model
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Counts the scans of the server.
    /// </summary>
    [DataContract]
    public class LantavoScanCounter
    {
        [DataMember]
        public long Count { get; set; }

        [DataMember]
        public double RunLength { get; set; }
    }
}
