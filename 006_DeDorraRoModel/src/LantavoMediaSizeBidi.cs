namespace De.DorraRo.Model
{
    using System;
    using System.Collections.ObjectModel;
    using System.Runtime.Serialization;

    /// <summary>
    /// Size of the medium loaded in a feeder.
    /// </summary>
    [DataContract]
    public class LantavoMediaSizeBidi
    {
        [DataMember]
        public long Id { get; set; }

        [DataMember]
        public double X { get; set; }

        [DataMember]
        public double Y { get; set; }

        [DataMember]
        public ObservableCollection<uint> ExcludedFeeders { get; set; }
    }
}
