using System;
using System.Runtime.Serialization;

namespace De.Lantavo.Client.Common
{
    /// <summary>
    /// Base of the settings of the WPF clients: the client setting with the local graphics engine's setting and the
    /// warnings the user chose to suppress.
    /// </summary>
    [DataContract]
    public abstract class LantavoWpfClientSettingBase : LantavoClientSetting, IZendaZaSetting
    {
        public const string SuppressMissingFontsWarningPropertyName = "SuppressMissingFontsWarning";
        public const string SuppressUnsupportedFileFormatForHighResolutionPreviewWarningPropertyName = "SuppressUnsupportedFileFormatForHighResolutionPreviewWarning";

        private bool suppressMissingFontsWarning;
        private bool suppressUnsupportedFileFormatForHighResolutionPreviewWarning;

        /// <summary>
        /// Gets or sets whether the warning about fonts a job needs and the client lacks is suppressed.
        /// </summary>
        [DataMember]
        public bool SuppressMissingFontsWarning
        {
            get
            {
                return this.suppressMissingFontsWarning;
            }

            set
            {
                if (this.suppressMissingFontsWarning != value)
                {
                    this.suppressMissingFontsWarning = value;
                    this.OnPropertyChanged(SuppressMissingFontsWarningPropertyName);
                }
            }
        }

        /// <summary>
        /// Gets or sets whether the warning about files whose format has no high-resolution preview is suppressed.
        /// </summary>
        [DataMember]
        public bool SuppressUnsupportedFileFormatForHighResolutionPreviewWarning
        {
            get
            {
                return this.suppressUnsupportedFileFormatForHighResolutionPreviewWarning;
            }

            set
            {
                if (this.suppressUnsupportedFileFormatForHighResolutionPreviewWarning != value)
                {
                    this.suppressUnsupportedFileFormatForHighResolutionPreviewWarning = value;
                    this.OnPropertyChanged(SuppressUnsupportedFileFormatForHighResolutionPreviewWarningPropertyName);
                }
            }
        }
    

        /// <summary>Gets or sets the number of graphics engine threads.</summary>
        [DataMember]
        public int NumberOfGffThreads { get; set; } = 1;

        /// <summary>Gets or sets whether idle graphics engines are ended.</summary>
        [DataMember]
        public bool GffKillIdleGraphicsEngines { get; set; }

        /// <summary>Gets or sets the data folder of the graphics engine.</summary>
        [DataMember]
        public string GraphicsEngineDataPath { get; set; } = "GraphicsEngine";

        /// <summary>Gets or sets the folder of the graphics engine's debug files.</summary>
        [DataMember]
        public string GraphicsEngineDebugPath { get; set; } = string.Empty;

        /// <summary>Gets or sets whether the graphics engine logs verbosely.</summary>
        [DataMember]
        public bool GffVerboseMode { get; set; }

        /// <summary>Gets or sets the largest size text is rendered at.</summary>
        [DataMember]
        public int MaximumTextRenderSize { get; set; } = 2000;

        /// <summary>Gets or sets whether the extended gamut check is used.</summary>
        [DataMember]
        public bool UseCheckGamutEx { get; set; }
    }
}
