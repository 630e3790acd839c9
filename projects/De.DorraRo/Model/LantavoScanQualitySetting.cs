using System.Runtime.Serialization;

namespace De.DorraRo.Model
{
    /// <summary>
    /// How a scan is filtered: the filter chain for black-and-white or grey scans and the one for
    /// colour scans.
    /// </summary>
    [DataContract]
    public class LantavoScanQualitySetting
    {
        [DataMember]
        public long Id { get; set; }

        [DataMember]
        public LantavoFilterChain FilterChainMono { get; set; }

        [DataMember]
        public LantavoFilterChain FilterChainColor { get; set; }

        /// <summary>
        /// Creates the missing filter chains and their missing filters; returns this setting.
        /// </summary>
        public LantavoScanQualitySetting CreateFilters()
        {
            this.FilterChainMono = (this.FilterChainMono ?? new LantavoFilterChain()).CreateFilters();
            this.FilterChainColor = (this.FilterChainColor ?? new LantavoFilterChain()).CreateFilters();
            return this;
        }

        /// <summary>
        /// The colour chain for colour scans, the mono chain for all others.
        /// </summary>
        public LantavoFilterChain GetFilterChain(LantavoColorMode colorMode)
        {
            return colorMode == LantavoColorMode.Color ? this.FilterChainColor : this.FilterChainMono;
        }

        /// <summary>
        /// True when the filter chain of the colour mode has adaptive black or white points that
        /// are not yet calculated from the image.
        /// </summary>
        public bool NeedAdaptiveCalculation(LantavoColorMode colorMode)
        {
            return LantavoAdaptiveBlackWhitePoint.NeedCalculation(this.GetFilterChain(colorMode));
        }

        /// <summary>
        /// Forgets the calculated adaptive black and white points of both filter chains.
        /// </summary>
        public void ClearCalculatedAdaptiveValues()
        {
            LantavoAdaptiveBlackWhitePoint.Clear(this.FilterChainMono);
            LantavoAdaptiveBlackWhitePoint.Clear(this.FilterChainColor);
        }
    }
}
