namespace De.DorraRo.Model
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.Serialization;

    /// <summary>
    /// The resolutions a scanner can scan with.
    /// </summary>
    [DataContract]
    public class LantavoScannerResolution
    {
        public LantavoScannerResolution()
        {
            this.Resolutions = new List<LantavoScannerResolutionTuple>();
        }

        [DataMember]
        public List<LantavoScannerResolutionTuple> Resolutions { get; set; }

        /// <summary>
        /// Picks the lowest resolution that reaches the requested dpi on both axes; when none
        /// does, the highest resolution is used.
        /// </summary>
        public LantavoScannerResolutionTuple CalculateUsedResolution(double requestedDpi)
        {
            if (this.Resolutions == null || this.Resolutions.Count == 0)
                throw new InvalidOperationException("The scanner has no resolutions.");

            var ordered = this.Resolutions.OrderBy(x => Math.Min(x.X, x.Y)).ThenBy(x => Math.Max(x.X, x.Y)).ToList();
            return ordered.FirstOrDefault(x => x.X >= requestedDpi && x.Y >= requestedDpi) ?? ordered.Last();
        }
    }
}
