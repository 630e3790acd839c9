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

        /// <summary>
        /// Takes the count and run length of the other counter over.
        /// </summary>
        public void Merge(LantavoScanCounter other)
        {
            if (other == null)
                throw new ArgumentNullException(nameof(other));
            this.Count = other.Count;
            this.RunLength = other.RunLength;
        }
    }
}
