namespace De.DorraRo.Model
{
    using System;
    using System.Collections.ObjectModel;
    using System.Runtime.Serialization;

    /// <summary>
    /// A media size a printer knows.
    /// </summary>
    [DataContract]
    public class LantavoMediaSize : LantavoSizeTuple
    {
        [DataMember]
        public int Id { get; set; }

        [DataMember]
        public string DisplayName { get; set; }

        [DataMember]
        public string PrinterSpecificId { get; set; }

        [DataMember]
        public LantavoMediaCutType CutType { get; set; }

        [DataMember]
        public ObservableCollection<uint> ExcludedFeeders { get; set; }

        /// <summary>
        /// Whether the size is one of the favourites offered for automatic media selection.
        /// </summary>
        [DataMember]
        public bool IsFavorite { get; set; }
    }
}
