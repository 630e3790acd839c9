using System;
using System.Runtime.Serialization;

namespace De.DorraRo.Model
{
    /// <summary>
    /// The colour management of one graphics engine command: the profile files resolved from an
    /// <see cref="LantavoIccSetting"/> plus the output, display, scanner and printer profiles.
    /// </summary>
    [DataContract]
    public class LantavoIccContainer
    {
        #region Profiles

        [DataMember]
        public string RgbInputIccProfileFileName { get; set; }

        [DataMember]
        public string CmykInputIccProfileFileName { get; set; }

        /// <summary>
        /// The file the engine writes the profile embedded in the input file to.
        /// </summary>
        [DataMember]
        public string ExtractedIccProfileFileName { get; set; }

        [DataMember]
        public string OutputProfile { get; set; }

        [DataMember]
        public string ScannerIcc { get; set; }

        [DataMember]
        public string DisplayProfileName { get; set; }

        [DataMember]
        public string CurrentPrinterIcc { get; set; }

        #endregion Profiles

        #region Options

        [DataMember]
        public bool UseIcc { get; set; }

        [DataMember]
        public bool FindDarkestBlack { get; set; }

        [DataMember]
        public bool CompensateGrey { get; set; }

        [DataMember]
        public bool KeepBlack { get; set; }

        [DataMember]
        public bool RgbUseEmbeddedProfile { get; set; }

        [DataMember]
        public bool CmykUseEmbeddedProfile { get; set; }

        [DataMember]
        public bool DisableColorManagementForDeviceCmyk { get; set; }

        [DataMember]
        public bool UseX3Profile { get; set; }

        [DataMember]
        public bool EnableOverprint { get; set; }

        [DataMember]
        public bool UseFastColor { get; set; }

        [DataMember]
        public bool SoftProof { get; set; }

        [DataMember]
        public bool GamutWarning { get; set; }

        [DataMember]
        public LantavoColorManagementColorSpace ColorSpace { get; set; }

        [DataMember]
        public LantavoColorManagementColorSpace FallbackOutputColorSpace { get; set; }

        [DataMember]
        public LantavoRenderingIntent RenderingIntent { get; set; }

        #endregion Options

        /// <summary>
        /// Takes over the options of an ICC setting and resolves its input profile ids to the
        /// profile files of the provider; an id the provider does not know leaves no file.
        /// </summary>
        /// <param name="iccSetting">The ICC setting of a print quality setting.</param>
        /// <param name="colorProfileProvider">The known colour profiles.</param>
        /// <param name="extractedIccProfileFileName">The file for the profile embedded in the input.</param>
        public void SetValuesFrom(LantavoIccSetting iccSetting, ILantavoColorProfileProvider colorProfileProvider, string extractedIccProfileFileName)
        {
            if (iccSetting == null)
                throw new ArgumentNullException(nameof(iccSetting));
            if (colorProfileProvider == null)
                throw new ArgumentNullException(nameof(colorProfileProvider));

            this.RgbInputIccProfileFileName = colorProfileProvider.FindAllListEntryById(iccSetting.RgbInputProfileId)?.FileName;
            this.CmykInputIccProfileFileName = colorProfileProvider.FindAllListEntryById(iccSetting.CmykInputProfileId)?.FileName;
            this.ExtractedIccProfileFileName = extractedIccProfileFileName;
            this.RgbUseEmbeddedProfile = iccSetting.RgbUseEmbeddedProfile;
            this.CmykUseEmbeddedProfile = iccSetting.CmykUseEmbeddedProfile;
            this.DisableColorManagementForDeviceCmyk = iccSetting.DisableColorManagementForDeviceCmyk;
            this.UseX3Profile = iccSetting.UseX3Profile;
            this.EnableOverprint = iccSetting.EnableOverprint;
            this.UseFastColor = iccSetting.UseFastColor;
            this.RenderingIntent = iccSetting.RenderingIntent;
        }
    }
}
