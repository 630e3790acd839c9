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

        /// <summary>
        /// How the value may be updated by the clients.
        /// </summary>
        [DataMember]
        public LantavoUpdateMode UpdateMode { get; set; }

        /// <summary>
        /// Takes the id, the size and the excluded feeders of <paramref name="mediaSize"/>.
        /// </summary>
        public void Merge(LantavoMediaSize mediaSize)
        {
            if (mediaSize == null) throw new ArgumentNullException(nameof(mediaSize));
            this.Id = mediaSize.Id;
            this.X = mediaSize.X;
            this.Y = mediaSize.Y;
            if (mediaSize.ExcludedFeeders != null)
            {
                this.ExcludedFeeders = new ObservableCollection<uint>(mediaSize.ExcludedFeeders);
            }
        }
    }
}
