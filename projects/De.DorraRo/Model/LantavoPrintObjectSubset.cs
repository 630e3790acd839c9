/*
 * Keeps a flat, serializable snapshot of the values of a LantavoPrintObject that decide whether
 * two print objects produce the same dithered bitmap. The interface lets that comparison read
 * either a full print object or this snapshot through the same getters. The constructor is the
 * only place most values are set: it copies them once from the source object, walking nested
 * objects (page detail, media/print-mode path, print resolution) to flatten them into single
 * properties.
 */
namespace De.DorraRo.Model
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Forward-only interface 
    /// Implemented by <see cref="LantavoPrintObject" /> and <see cref="LantavoPrintObjectSubset" />
    /// </summary>
    public interface ILantavoChecksForSameDitheredFile
    {
        long Id { get; }
        long PrinterTemplateId { get; }
        string PrintFileFingerprint { get; }
        int PageIndex { get; }
        long MediaId { get; }
        int MediaInfoVersionId { get; }
        LantavoColorantTypes ColorantType { get; }
        LantavoColorantColor MonochromeColorant { get; }
        int PrintModeId { get; }
        int PrintModeVersionId { get; }
        double Scaling { get; }
        LantavoMillimeterRectangle AreaRectangle { get; }
        LantavoRotation EffectiveRotation { get; }
        bool PrintModeIsotropic { get; }
        LantavoPrintQualitySetting PrintQualitySetting { get; }
        LantavoStampSetting Stamp { get; }
        LantavoHpglSetting HpglSetting { get; }
        LantavoPsSetting PsSetting { get; }
        bool UseSpecialDemoStamp { get; }
        /// <summary>
        /// This is the only interface member with a setter, so code that holds the interface can
        /// change the dither mode on either implementation.
        /// </summary>
        LantavoPostscriptDitherModeEx PostscriptMonochromeDitherMode { get; set; }
        double PostscriptMinimumLineWidth { get; }
        double PostscriptMinimumFeatureSize { get; }
        double HpglMinimumLineWidth { get; }
        double HpglMinimumGrayscale { get; }
        double HpglMinimumDitheredLineWidth { get; }
        int DwfMinimumLineWeight { get; }
    }

    /// <summary>
    /// Represents a sub-set of a <see cref="LantavoPrintObject" />, containing only those properties, that need to be considered when checking for equal dithered bitmaps.
    /// </summary>
    [DataContract(IsReference = true)]
    public class LantavoPrintObjectSubset : ILantavoChecksForSameDitheredFile
    {
        /// <summary>
        /// Id and the values down to UseSpecialDemoStamp have private setters and are filled only
        /// by the constructor; the serializer writes them through the DataMember attributes.
        /// </summary>
        [DataMember]
        public long Id { get; private set; }

        [DataMember]
        public long PrinterTemplateId { get; private set; }

        [DataMember]
        public string PrintFileFingerprint { get; private set; }

        [DataMember]
        public int PageIndex { get; private set; }

        [DataMember]
        public long MediaId { get; private set; }

        [DataMember]
        public int MediaInfoVersionId { get; private set; }

        [DataMember]
        public LantavoColorantTypes ColorantType { get; private set; }

        [DataMember]
        public int PrintModeId { get; private set; }

        [DataMember]
        public int PrintModeVersionId { get; private set; }

        [DataMember]
        public double Scaling { get; private set; }

        [DataMember]
        public LantavoMillimeterRectangle AreaRectangle { get; private set; }

        [DataMember]
        public LantavoRotation EffectiveRotation { get; private set; }

        [DataMember]
        public bool PrintModeIsotropic { get; private set; }

        [DataMember]
        public LantavoPrintQualitySetting PrintQualitySetting { get; private set; }

        [DataMember]
        public LantavoStampSetting Stamp { get; private set; }

        [DataMember]
        public LantavoHpglSetting HpglSetting { get; private set; }

        [DataMember]
        public LantavoPsSetting PsSetting { get; private set; }

        [DataMember]
        public bool UseSpecialDemoStamp { get; private set; }

        /// <summary>
        /// Unlike the properties above, these Postscript/HPGL/DWF thresholds and the colorant have
        /// public setters, so they can be changed after the snapshot is taken.
        /// </summary>
        [DataMember]
        public LantavoPostscriptDitherModeEx PostscriptMonochromeDitherMode { get; set; }

        [DataMember]
        public double PostscriptMinimumLineWidth { get; set; }

        [DataMember]
        public double PostscriptMinimumFeatureSize { get; set; }

        [DataMember]
        public double HpglMinimumLineWidth { get; set; }

        [DataMember]
        public double HpglMinimumGrayscale { get; set; }

        [DataMember]
        public double HpglMinimumDitheredLineWidth { get; set; }

        [DataMember]
        public int DwfMinimumLineWeight { get; set; }

        [DataMember]
        public LantavoColorantColor MonochromeColorant { get; set; }

        /// <summary>
        /// Takes its values from a live print object; PageDetail, MediaPrintModeVersionPath with
        /// its MediaInfoVersion, MediaColorantCompatibility, PrintMode and PrintModeVersion, and
        /// PrintResolution must all be non-null, or a NullReferenceException escapes partway
        /// through.
        /// </summary>
        public LantavoPrintObjectSubset(LantavoPrintObject printObject)
        {
            if (printObject == null)
            {
                throw new ArgumentNullException("printObject");
            }

            this.Id = printObject.Id;
            this.PrinterTemplateId = printObject.PrinterTemplateId;
            this.PrintFileFingerprint = printObject.PrintFileFingerprint;
            // The next lines flatten nested ids into single values, so later comparisons need no
            // navigation through the source object.
            this.PageIndex = printObject.PageDetail.PageIndex;
            this.MediaId = printObject.MediaPrintModeVersionPath.MediaId;
            this.MediaInfoVersionId = printObject.MediaPrintModeVersionPath.MediaInfoVersion.Id;
            this.ColorantType = printObject.MediaPrintModeVersionPath.MediaColorantCompatibility.ColorantTypes;
            this.MonochromeColorant = printObject.MonochromeColorant;
            this.PrintModeId = printObject.MediaPrintModeVersionPath.PrintMode.Id;
            this.PrintModeVersionId = printObject.MediaPrintModeVersionPath.PrintModeVersion.Id;
            this.Scaling = printObject.Scaling;
            this.AreaRectangle = printObject.AreaRectangle;
            this.EffectiveRotation = printObject.EffectiveRotation;
            this.PrintQualitySetting = printObject.PrintQualitySetting;
            this.Stamp = printObject.Stamp;
            this.HpglSetting = printObject.HpglSetting;
            this.PsSetting = printObject.PsSetting;
            // The aspect ratio is tested with == and no tolerance: 1 gives true, while 0.5 or 2
            // gives false.
            this.PrintModeIsotropic = printObject.PrintResolution.AspectRatio == 1;
            this.UseSpecialDemoStamp = printObject.UseSpecialDemoStamp;

            // The minimum line width, grayscale, feature size, dither mode and line weight
            // thresholds are copied last, into the publicly settable properties.
            this.HpglMinimumLineWidth = printObject.HpglMinimumLineWidth;
            this.HpglMinimumGrayscale = printObject.HpglMinimumGrayscale;
            this.HpglMinimumDitheredLineWidth = printObject.HpglMinimumDitheredLineWidth;
            this.PostscriptMinimumLineWidth = printObject.PostscriptMinimumLineWidth;
            this.PostscriptMinimumFeatureSize = printObject.PostscriptMinimumFeatureSize;
            this.PostscriptMonochromeDitherMode = printObject.PostscriptMonochromeDitherMode;
            this.DwfMinimumLineWeight = printObject.DwfMinimumLineWeight;
        }
    }
}
