using System;
using System.Runtime.Serialization;

namespace De.DorraRo.Model
{
    /// <summary>
    /// How PostScript and PDF files are rendered. The static members are the rendering options of
    /// the whole process, read from the configuration.
    /// </summary>
    [DataContract]
    public class LantavoPsSetting
    {
        #region Process-wide options

        public static bool SuppressDelayBind { get; set; }

        public static int MinimumLineWidthMode { get; set; }

        public static bool AlignToPixels { get; set; }

        public static LantavoPostscriptAntialiasingMode TextAlphaBits { get; set; }

        public static LantavoPostscriptAntialiasingMode GraphicsAlphaBits { get; set; }

        #endregion Process-wide options

        [DataMember]
        public long Id { get; set; }

        [DataMember]
        public bool ApplyTransparency { get; set; }

        [DataMember]
        public LantavoPostscriptMinFeatureSize MinFeatureSize { get; set; }

        [DataMember]
        public LantavoPostscriptMinLineWidth MinLineWidth { get; set; }

        [DataMember]
        public bool NoInterpolation { get; set; }

        [DataMember]
        public int DitherPPI { get; set; }

        [DataMember]
        public int ScreenFrequency { get; set; }

        [DataMember]
        public LantavoPostscriptDitherModeEx DitherMode { get; set; }

        [DataMember]
        public bool ShowAnnotations { get; set; }

        /// <summary>
        /// Takes over every rendering value of another setting; the id stays.
        /// </summary>
        public void CopyContent(LantavoPsSetting other)
        {
            if (other == null)
                throw new ArgumentNullException(nameof(other));
            this.ApplyTransparency = other.ApplyTransparency;
            this.MinFeatureSize = other.MinFeatureSize;
            this.MinLineWidth = other.MinLineWidth;
            this.NoInterpolation = other.NoInterpolation;
            this.DitherPPI = other.DitherPPI;
            this.ScreenFrequency = other.ScreenFrequency;
            this.DitherMode = other.DitherMode;
            this.ShowAnnotations = other.ShowAnnotations;
        }

        /// <summary>
        /// True when every rendering value equals the other's; the id is not compared.
        /// </summary>
        public bool ContentEquals(LantavoPsSetting other)
        {
            return other != null
                && this.ApplyTransparency == other.ApplyTransparency
                && this.MinFeatureSize == other.MinFeatureSize
                && this.MinLineWidth == other.MinLineWidth
                && this.NoInterpolation == other.NoInterpolation
                && this.DitherPPI == other.DitherPPI
                && this.ScreenFrequency == other.ScreenFrequency
                && this.DitherMode == other.DitherMode
                && this.ShowAnnotations == other.ShowAnnotations;
        }

        public bool ValueEquals(LantavoPsSetting other)
        {
            return this.ContentEquals(other);
        }
    }
}
