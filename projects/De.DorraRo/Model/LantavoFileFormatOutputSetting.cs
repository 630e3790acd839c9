using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Globalization;

namespace De.DorraRo.Model
{
    /// <summary>
    /// The output file of a scan: its format, the compression per colour depth, the document
    /// information and, for PDF, passwords and permissions.
    /// </summary>
    [DataContract]
    [System.ComponentModel.DataAnnotations.Schema.ComplexType]
    public class LantavoFileFormatOutputSetting : INotifyPropertyChanged
    {
        private LantavoImageDataOutputFormat _imageDataFormat;

        #region Properties

        [DataMember]
        public long Id { get; set; }

        [DataMember]
        public LantavoImageDataOutputFormat ImageDataFormat
        {
            get { return this._imageDataFormat; }
            set
            {
                if (this._imageDataFormat == value)
                    return;
                this._imageDataFormat = value;
                this.OnPropertyChanged();
                this.OnPropertyChanged(nameof(this.ColorDepths));
                this.OnPropertyChanged(nameof(this.MultipageAllowed));
                this.OnPropertyChanged(nameof(this.DefaultExtension));
            }
        }

        [DataMember]
        public LantavoFileCompression FileCompressionMono { get; set; } = new LantavoFileCompression();

        [DataMember]
        public LantavoFileCompression FileCompressionGray { get; set; } = new LantavoFileCompression();

        [DataMember]
        public LantavoFileCompression FileCompressionColor { get; set; } = new LantavoFileCompression();

        [DataMember]
        public LantavoConfirmableValue<string> Title { get; set; } = new LantavoConfirmableValue<string>();

        [DataMember]
        public LantavoConfirmableValue<string> Author { get; set; } = new LantavoConfirmableValue<string>();

        [DataMember]
        public LantavoConfirmableValue<string> Subject { get; set; } = new LantavoConfirmableValue<string>();

        [DataMember]
        public LantavoConfirmableValue<string> Keywords { get; set; } = new LantavoConfirmableValue<string>();

        [DataMember]
        public LantavoConfirmableValue<string> Comment { get; set; } = new LantavoConfirmableValue<string>();

        [DataMember]
        public LantavoConfirmableValue<string> Copyright { get; set; } = new LantavoConfirmableValue<string>();

        [DataMember]
        public LantavoConfirmableValue<string> UserPassword { get; set; } = new LantavoConfirmableValue<string>();

        [DataMember]
        public LantavoConfirmableValue<string> OwnerPassword { get; set; } = new LantavoConfirmableValue<string>();

        [DataMember]
        public LantavoConfirmableValue<bool> AllowPrinting { get; set; } = new LantavoConfirmableValue<bool> { Value = true };

        [DataMember]
        public LantavoConfirmableValue<bool> AllowModification { get; set; } = new LantavoConfirmableValue<bool> { Value = true };

        [DataMember]
        public LantavoConfirmableValue<bool> AllowGraphicExtraction { get; set; } = new LantavoConfirmableValue<bool> { Value = true };

        [DataMember]
        public LantavoConfirmableValue<bool> AllowAnnotationsSignatures { get; set; } = new LantavoConfirmableValue<bool> { Value = true };

        /// <summary>
        /// The colour depths the format can hold.
        /// </summary>
        public LantavoColorDepths ColorDepths
        {
            get
            {
                switch (this.ImageDataFormat)
                {
                    case LantavoImageDataOutputFormat.Jpeg:
                        return LantavoColorDepths.ColorDepth8 | LantavoColorDepths.ColorDepth32;
                    case LantavoImageDataOutputFormat.Calg4:
                        return LantavoColorDepths.ColorDepth1;
                    default:
                        return LantavoColorDepths.ColorDepth1 | LantavoColorDepths.ColorDepth8 | LantavoColorDepths.ColorDepth32;
                }
            }
        }

        /// <summary>
        /// Whether several pages can be written into one file of the format.
        /// </summary>
        public bool MultipageAllowed
        {
            get
            {
                return this.ImageDataFormat == LantavoImageDataOutputFormat.Tiff
                    || this.ImageDataFormat == LantavoImageDataOutputFormat.Pdf15
                    || this.ImageDataFormat == LantavoImageDataOutputFormat.Pdf15Pdfa;
            }
        }

        /// <summary>
        /// The file name extension of the format, without the dot.
        /// </summary>
        public string DefaultExtension
        {
            get
            {
                switch (this.ImageDataFormat)
                {
                    case LantavoImageDataOutputFormat.Jpeg:
                        return "jpg";
                    case LantavoImageDataOutputFormat.Pdf15:
                    case LantavoImageDataOutputFormat.Pdf15Pdfa:
                        return "pdf";
                    case LantavoImageDataOutputFormat.Dwf:
                        return "dwf";
                    case LantavoImageDataOutputFormat.Calg4:
                        return "cal";
                    default:
                        return "tif";
                }
            }
        }

        /// <summary>
        /// The writer type of the format in the graphics engine.
        /// </summary>
        public string GraphicsEngineIdentifier
        {
            get { return this.DefaultExtension; }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// The colour depth of an image of a colour mode: 1 bit for black-and-white, 8 bits for
        /// grey, 32 bits for colour.
        /// </summary>
        public static LantavoColorDepths Convert(LantavoColorMode colorMode)
        {
            switch (colorMode)
            {
                case LantavoColorMode.BlackWhite:
                    return LantavoColorDepths.ColorDepth1;
                case LantavoColorMode.Gray:
                    return LantavoColorDepths.ColorDepth8;
                default:
                    return LantavoColorDepths.ColorDepth32;
            }
        }

        /// <summary>
        /// The writer parameters of the graphics engine for an image of a colour depth: its
        /// compression, the document information that is set and, for PDF, passwords and
        /// permissions.
        /// </summary>
        public string GetGraphicsEngineParameter(LantavoColorDepths colorDepth)
        {
            LantavoFileCompression compression;
            switch (colorDepth)
            {
                case LantavoColorDepths.ColorDepth1:
                    compression = this.FileCompressionMono;
                    break;
                case LantavoColorDepths.ColorDepth8:
                    compression = this.FileCompressionGray;
                    break;
                default:
                    compression = this.FileCompressionColor;
                    break;
            }

            string parameter = string.Empty;
            if (compression != null)
            {
                parameter += Parameter("compression", compression.Method.ToString().ToLowerInvariant());
                if (compression.Method == LantavoFileCompressionMethod.Jpeg)
                    parameter += Parameter("quality", compression.Value);
                else if (compression.Method == LantavoFileCompressionMethod.Zlib)
                    parameter += Parameter("level", compression.Value);
            }

            parameter += TextParameter("title", this.Title)
                + TextParameter("author", this.Author)
                + TextParameter("subject", this.Subject)
                + TextParameter("keywords", this.Keywords)
                + TextParameter("comment", this.Comment)
                + TextParameter("copyright", this.Copyright);

            if (this.ImageDataFormat == LantavoImageDataOutputFormat.Pdf15Pdfa)
            {
                parameter += Parameter("pdfa", true);
            }
            else if (this.ImageDataFormat == LantavoImageDataOutputFormat.Pdf15)
            {
                parameter += TextParameter("user_password", this.UserPassword) + TextParameter("owner_password", this.OwnerPassword);
                // Permissions only mean something once the file has an owner password.
                if (!string.IsNullOrEmpty(this.OwnerPassword?.Value))
                {
                    parameter += FlagParameter("allow_print", this.AllowPrinting)
                        + FlagParameter("allow_modify", this.AllowModification)
                        + FlagParameter("allow_extract", this.AllowGraphicExtraction)
                        + FlagParameter("allow_annotate", this.AllowAnnotationsSignatures);
                }
            }

            return parameter;
        }

        /// <summary>
        /// Takes over every value of another setting as copies; the id stays.
        /// </summary>
        public void UpdateFrom(LantavoFileFormatOutputSetting other)
        {
            if (other == null)
                throw new ArgumentNullException(nameof(other));
            var copy = LantavoDataContractCloner.Clone(other);
            this.FileCompressionMono = copy.FileCompressionMono;
            this.FileCompressionGray = copy.FileCompressionGray;
            this.FileCompressionColor = copy.FileCompressionColor;
            this.Title = copy.Title;
            this.Author = copy.Author;
            this.Subject = copy.Subject;
            this.Keywords = copy.Keywords;
            this.Comment = copy.Comment;
            this.Copyright = copy.Copyright;
            this.UserPassword = copy.UserPassword;
            this.OwnerPassword = copy.OwnerPassword;
            this.AllowPrinting = copy.AllowPrinting;
            this.AllowModification = copy.AllowModification;
            this.AllowGraphicExtraction = copy.AllowGraphicExtraction;
            this.AllowAnnotationsSignatures = copy.AllowAnnotationsSignatures;
            this.ImageDataFormat = copy.ImageDataFormat;
            this.OnPropertyChanged(string.Empty);
        }

        /// <summary>
        /// True when another setting writes the same file (ids are not compared).
        /// </summary>
        public bool ContentEquals(LantavoFileFormatOutputSetting other)
        {
            return this.ContentEquals(other, ConfirmOnSubmissionHandling.Compare);
        }

        /// <summary>
        /// True when another setting writes the same file (ids are not compared; the "confirm on
        /// submission" flags only when asked).
        /// </summary>
        public bool ContentEquals(LantavoFileFormatOutputSetting other, ConfirmOnSubmissionHandling confirmOnSubmissionHandling)
        {
            if (other == null)
                return false;
            var thisCopy = LantavoDataContractCloner.Clone(this);
            var otherCopy = LantavoDataContractCloner.Clone(other);
            thisCopy.Id = otherCopy.Id = 0;
            if (confirmOnSubmissionHandling == ConfirmOnSubmissionHandling.Ignore)
            {
                ClearConfirmOnSubmission(thisCopy);
                ClearConfirmOnSubmission(otherCopy);
            }
            return LantavoDataContractCloner.ToXml(thisCopy) == LantavoDataContractCloner.ToXml(otherCopy);
        }

        /// <summary>
        /// One "/name=value " token of a graphics engine setup string; a text holding blanks or
        /// brackets is quoted.
        /// </summary>
        private static string Parameter(string name, object value)
        {
            string text;
            if (value is bool)
                text = (bool)value ? "Y" : "N";
            else
                text = System.Convert.ToString(value, CultureInfo.InvariantCulture) ?? string.Empty;
            if (text.Length == 0 || text.IndexOfAny(new[] { ' ', '\t', '\r', '\n', '(', ')' }) >= 0)
                text = "\"" + text + "\"";
            return "/" + name + "=" + text + " ";
        }

        private static void ClearConfirmOnSubmission(LantavoFileFormatOutputSetting setting)
        {
            foreach (var property in typeof(LantavoFileFormatOutputSetting).GetProperties())
            {
                var value = property.GetIndexParameters().Length == 0 ? property.GetValue(setting) : null;
                value?.GetType().GetProperty("ConfirmOnSubmission")?.SetValue(value, false);
            }
        }

        private static string TextParameter(string name, LantavoConfirmableValue<string> value)
        {
            return string.IsNullOrEmpty(value?.Value) ? string.Empty : Parameter(name, value.Value);
        }

        private static string FlagParameter(string name, LantavoConfirmableValue<bool> value)
        {
            return Parameter(name, value == null || value.Value);
        }

        #endregion Methods

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion INotifyPropertyChanged
    }
}
