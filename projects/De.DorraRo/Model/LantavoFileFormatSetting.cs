using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.Serialization;

namespace De.DorraRo.Model
{
    /// <summary>
    /// The system-wide handling of input file formats: minimum widths for vector formats, colour
    /// detection and the file extensions that are not accepted.
    /// </summary>
    [DataContract]
    public class LantavoFileFormatSetting
    {
        public LantavoFileFormatSetting()
        {
            this.ExcludedFileExtensions = new ObservableCollection<string>();
        }

        [DataMember]
        public double HpglMinimumLineWidth { get; set; }

        [DataMember]
        public double HpglMinimumGrayscale { get; set; }

        [DataMember]
        public double HpglMinimumDitheredLineWidth { get; set; }

        [DataMember]
        public int DwfMinimumLineWeight { get; set; }

        [DataMember]
        public double PostscriptMinimumFeatureSize { get; set; }

        [DataMember]
        public double PostscriptMinimumLineWidth { get; set; }

        [DataMember]
        public LantavoPostscriptDitherModeEx PostscriptMonochromeDitherMode { get; set; }

        [DataMember]
        public int CalcompStepsPerInch { get; set; }

        [DataMember]
        public bool DetectColor { get; set; }

        /// <summary>
        /// Extensions without dot, lower case.
        /// </summary>
        [DataMember]
        public ObservableCollection<string> ExcludedFileExtensions { get; set; }

        /// <summary>
        /// Trims the given extensions, drops a leading dot, makes them lower case and leaves out
        /// empty ones and repeats.
        /// </summary>
        public static IEnumerable<string> NormalizeStrings(IEnumerable<string> strings)
        {
            return (strings ?? Enumerable.Empty<string>())
                .Where(x => x != null)
                .Select(x => x.Trim().TrimStart('.').ToLowerInvariant())
                .Where(x => x.Length > 0)
                .Distinct(StringComparer.Ordinal)
                .ToList();
        }
    }
}
