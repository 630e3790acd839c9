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

        /// <summary>
        /// The size series the size belongs to (ISO A, ANSI, ARCH, ...).
        /// </summary>
        [DataMember]
        public LantavoMediaSizeGroup Group { get; set; }

        /// <summary>
        /// The factor (1 = 100 %) that scales the source size to fit the target size, short edge to short edge and
        /// long edge to long edge; null when a size is missing or empty.
        /// </summary>
        public static double? CalculateScalingFactor(LantavoMediaSize source, LantavoMediaSize target)
        {
            if (source == null || target == null || Math.Min(source.X, source.Y) <= 0)
                return null;
            return Math.Min(Math.Min(target.X, target.Y) / Math.Min(source.X, source.Y), Math.Max(target.X, target.Y) / Math.Max(source.X, source.Y));
        }
    }
}
