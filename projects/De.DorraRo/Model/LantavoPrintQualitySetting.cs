using System.Runtime.Serialization;

namespace De.DorraRo.Model
{
    /// <summary>
    /// How a job area is printed: colour mode, colour management and the filter chain of each
    /// colour space.
    /// </summary>
    [DataContract]
    public class LantavoPrintQualitySetting
    {
        [DataMember]
        public long Id { get; set; }

        [DataMember]
        public LantavoColorMode ColorMode { get; set; }

        [DataMember]
        public LantavoColorManagementColorSpace ColorManagementColorSpace { get; set; }

        [DataMember]
        public LantavoIccSetting IccSetting { get; set; } = new LantavoIccSetting();

        [DataMember]
        public LantavoFilterChain FilterChainBlack { get; set; }

        [DataMember]
        public LantavoFilterChain FilterChainGray { get; set; }

        [DataMember]
        public LantavoFilterChain FilterChainRgb { get; set; }

        [DataMember]
        public LantavoFilterChain FilterChainCmyk { get; set; }

        [DataMember]
        public LantavoFilterChain FilterChainLab { get; set; }

        /// <summary>
        /// Creates the missing filter chains and their missing filters; returns this setting.
        /// </summary>
        public LantavoPrintQualitySetting CreateFilters()
        {
            this.IccSetting = this.IccSetting ?? new LantavoIccSetting();
            this.FilterChainBlack = (this.FilterChainBlack ?? new LantavoFilterChain()).CreateFilters();
            this.FilterChainGray = (this.FilterChainGray ?? new LantavoFilterChain()).CreateFilters();
            this.FilterChainRgb = (this.FilterChainRgb ?? new LantavoFilterChain()).CreateFilters();
            this.FilterChainCmyk = (this.FilterChainCmyk ?? new LantavoFilterChain()).CreateFilters();
            this.FilterChainLab = (this.FilterChainLab ?? new LantavoFilterChain()).CreateFilters();
            return this;
        }

        /// <summary>
        /// The filter chain that the graphics engine applies for a colour mode (see
        /// LantavoGraphicsEngineParameterConverter.GetGraphicsEngineSetupPrintQualitySetting).
        /// </summary>
        public LantavoFilterChain GetFilterChain(LantavoColorMode colorMode)
        {
            switch (colorMode)
            {
                case LantavoColorMode.BlackWhite:
                    return this.FilterChainBlack;
                case LantavoColorMode.Gray:
                    return this.FilterChainGray;
                case LantavoColorMode.Color:
                    switch (this.ColorManagementColorSpace)
                    {
                        case LantavoColorManagementColorSpace.Cmyk:
                        case LantavoColorManagementColorSpace.CmykGray:
                            return this.FilterChainCmyk;
                        case LantavoColorManagementColorSpace.Lab:
                            return this.FilterChainLab;
                        default:
                            return this.FilterChainRgb;
                    }
                default:
                    return null;
            }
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
        /// Forgets the calculated adaptive black and white points of every filter chain.
        /// </summary>
        public void ClearCalculatedAdaptiveValues()
        {
            LantavoAdaptiveBlackWhitePoint.Clear(this.FilterChainBlack);
            LantavoAdaptiveBlackWhitePoint.Clear(this.FilterChainGray);
            LantavoAdaptiveBlackWhitePoint.Clear(this.FilterChainRgb);
            LantavoAdaptiveBlackWhitePoint.Clear(this.FilterChainCmyk);
            LantavoAdaptiveBlackWhitePoint.Clear(this.FilterChainLab);
        }

        /// <summary>
        /// A copy that shares no object with this setting.
        /// </summary>
        public LantavoPrintQualitySetting DeepClone()
        {
            return LantavoDataContractCloner.Clone(this);
        }
    }
}
