using System;
using System.Runtime.Serialization;

namespace De.DorraRo.Model
{
    /// <summary>
    /// A stamp: text and/or image placed on a page at an anchor, with its font, angle, opacity and
    /// border distance.
    /// </summary>
    [DataContract]
    public class LantavoStampSetting
    {
        public LantavoStampSetting()
        {
        }

        /// <summary>
        /// Creates a copy of another stamp setting.
        /// </summary>
        public LantavoStampSetting(LantavoStampSetting other)
            : this()
        {
            this.UpdateFrom(other);
        }

        [DataMember]
        public long Id { get; set; }

        /// <summary>
        /// The distance of the stamp from the page edges in millimetres.
        /// </summary>
        [DataMember]
        public LantavoMillimeterBorder Border { get; set; } = new LantavoMillimeterBorder();

        [DataMember]
        public LantavoAnchorPage Anchor { get; set; }

        /// <summary>
        /// The angle in degrees, counterclockwise.
        /// </summary>
        [DataMember]
        public double Angle { get; set; }

        /// <summary>
        /// From 0 (invisible) to 1 (opaque).
        /// </summary>
        [DataMember]
        public double Opacity { get; set; } = 1.0;

        [DataMember]
        public LantavoStampMergingMethod MergingMethod { get; set; }

        [DataMember]
        public LantavoTextImagePlacement TextImagePlacement { get; set; }

        [DataMember]
        public double TextImageHorizontalSpacing { get; set; }

        [DataMember]
        public double TextImageVerticalSpacing { get; set; }

        [DataMember]
        public bool ScaleWithImage { get; set; }

        [DataMember]
        public bool ScalePositionWithImage { get; set; }

        /// <summary>
        /// The text; it may hold placeholders that are expanded when the stamp is printed.
        /// </summary>
        [DataMember]
        public string TextContent { get; set; } = string.Empty;

        [DataMember]
        public LantavoColorQuad TextFontColor { get; set; } = new LantavoColorQuad();

        [DataMember]
        public string TextFontFamily { get; set; } = string.Empty;

        [DataMember]
        public double TextFontHeight { get; set; }

        [DataMember]
        public bool TextFontIsBold { get; set; }

        [DataMember]
        public bool TextFontIsItalic { get; set; }

        [DataMember]
        public bool TextFontIsUnderline { get; set; }

        /// <summary>
        /// The image file: a path below the image resources, or a full path once resolved.
        /// </summary>
        [DataMember]
        public string ImagePath { get; set; } = string.Empty;

        /// <summary>
        /// The image width in millimetres.
        /// </summary>
        [DataMember]
        public double ImageWidth { get; set; }

        /// <summary>
        /// The image height in millimetres.
        /// </summary>
        [DataMember]
        public double ImageHeight { get; set; }

        /// <summary>
        /// Takes over every value of another stamp setting (border and colour as copies); the id
        /// stays.
        /// </summary>
        public void UpdateFrom(LantavoStampSetting other)
        {
            if (other == null)
                throw new ArgumentNullException(nameof(other));
            this.Border = other.Border == null ? null : new LantavoMillimeterBorder(other.Border.Top, other.Border.Left, other.Border.Bottom, other.Border.Right);
            this.Anchor = other.Anchor;
            this.Angle = other.Angle;
            this.Opacity = other.Opacity;
            this.MergingMethod = other.MergingMethod;
            this.TextImagePlacement = other.TextImagePlacement;
            this.TextImageHorizontalSpacing = other.TextImageHorizontalSpacing;
            this.TextImageVerticalSpacing = other.TextImageVerticalSpacing;
            this.ScaleWithImage = other.ScaleWithImage;
            this.ScalePositionWithImage = other.ScalePositionWithImage;
            this.TextContent = other.TextContent;
            this.TextFontColor = other.TextFontColor == null ? null : new LantavoColorQuad(other.TextFontColor);
            this.TextFontFamily = other.TextFontFamily;
            this.TextFontHeight = other.TextFontHeight;
            this.TextFontIsBold = other.TextFontIsBold;
            this.TextFontIsItalic = other.TextFontIsItalic;
            this.TextFontIsUnderline = other.TextFontIsUnderline;
            this.ImagePath = other.ImagePath;
            this.ImageWidth = other.ImageWidth;
            this.ImageHeight = other.ImageHeight;
        }
    }
}
