namespace De.DorraRo.Model
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Runtime.Serialization;

    /// <summary>
    /// The media sizes of a printer.
    /// </summary>
    [DataContract]
    public class LantavoMediaSizeList
    {
        [DataMember]
        public ObservableCollection<LantavoMediaSize> MediaSizes { get; set; }

        /// <summary>
        /// The sizes that one of the installed feeders of the requested type (any type for None) can take:
        /// a size that excludes all of them is left out.
        /// </summary>
        public IEnumerable<LantavoMediaSize> PossibleMediaSizes(IEnumerable<LantavoFeeder> feeders, LantavoFeederType requestedFeederType)
        {
            var feederIndexes = (feeders ?? Enumerable.Empty<LantavoFeeder>())
                .Where(f => (f.Installed == null || f.Installed.Installed) && (requestedFeederType == LantavoFeederType.None || f.Type == requestedFeederType))
                .Select(f => f.Index)
                .ToList();
            return (this.MediaSizes ?? Enumerable.Empty<LantavoMediaSize>())
                .Where(m => m.ExcludedFeeders == null || feederIndexes.Any(i => !m.ExcludedFeeders.Contains(i)))
                .ToList();
        }
    }
}
