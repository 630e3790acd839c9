using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace De.DorraRo.Model
{
    /// <summary>
    /// How HP-GL and RTL files are rendered.
    /// </summary>
    [DataContract]
    public class LantavoHpglSetting
    {
        [DataMember]
        public long Id { get; set; }

        [DataMember]
        public bool Merge { get; set; }

        [DataMember]
        public bool SnapToSolid { get; set; }

        [DataMember]
        public bool PenWidthByFile { get; set; }

        [DataMember]
        public bool PenColorByFile { get; set; }

        [DataMember]
        public LantavoHpglLineRasterMode LineRasterMode { get; set; }

        /// <summary>
        /// The line width offset in pixels.
        /// </summary>
        [DataMember]
        public double LineWidthCompensation { get; set; }

        [DataMember]
        public bool UseRoundEndCappings { get; set; }

        [DataMember]
        public bool UsePhotoRasterMode { get; set; }

        [DataMember]
        public double RasterDensity { get; set; }

        [DataMember]
        public LantavoHpglRtlRasterMode RtlRasterMode { get; set; }

        /// <summary>
        /// Further engine options in the option syntax of the graphics engine.
        /// </summary>
        [DataMember]
        public string AdditionalParameter { get; set; }

        [DataMember]
        public List<LantavoHpglPen> HpglPens { get; set; } = new List<LantavoHpglPen>();

        /// <summary>
        /// Takes over every rendering value of another setting, pens as copies; the id stays.
        /// </summary>
        public void CopyContentFrom(LantavoHpglSetting other)
        {
            if (other == null)
                throw new ArgumentNullException(nameof(other));
            this.Merge = other.Merge;
            this.SnapToSolid = other.SnapToSolid;
            this.PenWidthByFile = other.PenWidthByFile;
            this.PenColorByFile = other.PenColorByFile;
            this.LineRasterMode = other.LineRasterMode;
            this.LineWidthCompensation = other.LineWidthCompensation;
            this.UseRoundEndCappings = other.UseRoundEndCappings;
            this.UsePhotoRasterMode = other.UsePhotoRasterMode;
            this.RasterDensity = other.RasterDensity;
            this.RtlRasterMode = other.RtlRasterMode;
            this.AdditionalParameter = other.AdditionalParameter;
            this.HpglPens = (other.HpglPens ?? new List<LantavoHpglPen>())
                .Select(x => new LantavoHpglPen { PenNumber = x.PenNumber, Width = x.Width, Color = x.Color == null ? null : new LantavoRgbColorValue(x.Color.ValueR, x.Color.ValueG, x.Color.ValueB) })
                .ToList();
        }

        /// <summary>
        /// True when another setting renders the same way (ids are not compared).
        /// </summary>
        public bool ContentEquals(LantavoHpglSetting other)
        {
            if (other == null)
                return false;
            var pens = this.HpglPens ?? new List<LantavoHpglPen>();
            var otherPens = other.HpglPens ?? new List<LantavoHpglPen>();
            return this.Merge == other.Merge
                && this.SnapToSolid == other.SnapToSolid
                && this.PenWidthByFile == other.PenWidthByFile
                && this.PenColorByFile == other.PenColorByFile
                && this.LineRasterMode == other.LineRasterMode
                && this.LineWidthCompensation == other.LineWidthCompensation
                && this.UseRoundEndCappings == other.UseRoundEndCappings
                && this.UsePhotoRasterMode == other.UsePhotoRasterMode
                && this.RasterDensity == other.RasterDensity
                && this.RtlRasterMode == other.RtlRasterMode
                && string.Equals(this.AdditionalParameter ?? string.Empty, other.AdditionalParameter ?? string.Empty, StringComparison.Ordinal)
                && pens.Count == otherPens.Count
                && pens.Zip(otherPens, (a, b) => a.PenNumber == b.PenNumber && a.Width == b.Width && (a.Color == null ? b.Color == null : a.Color.ValueEquals(b.Color, true))).All(x => x);
        }
    }
}
