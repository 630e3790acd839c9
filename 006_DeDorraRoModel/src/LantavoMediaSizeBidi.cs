namespace De.DorraRo.Model
{
    using System;
    using System.Collections.ObjectModel;
    using System.Runtime.Serialization;

    /// <summary>
    /// Size of the medium loaded in a feeder.
    /// </summary>
    [DataContract]
    public class LantavoMediaSizeBidi : LantavoSizeTuple
    {
        [DataMember]
        public int Id { get; set; }

        [DataMember]
        public ObservableCollection<uint> ExcludedFeeders { get; set; }
    }
}
