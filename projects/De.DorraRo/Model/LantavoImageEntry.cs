using System;
using System.Runtime.Serialization;

namespace De.DorraRo.Model
{
    /// <summary>
    /// An image that stamps can use: its file below the image resources and its size in
    /// millimetres.
    /// </summary>
    [DataContract]
    public class LantavoImageEntry : LantavoListEntry
    {
        private string _relativeFileName;
        private double _imageWidth;
        private double _imageHeight;

        public LantavoImageEntry()
        {
        }

        public LantavoImageEntry(LantavoImageEntry other)
        {
            this.CopyContentFrom(other);
        }

        [DataMember]
        public string RelativeFileName
        {
            get { return this._relativeFileName; }
            set { this.SetField(ref this._relativeFileName, value); }
        }

        [DataMember]
        public double ImageWidth
        {
            get { return this._imageWidth; }
            set { this.SetField(ref this._imageWidth, value); }
        }

        [DataMember]
        public double ImageHeight
        {
            get { return this._imageHeight; }
            set { this.SetField(ref this._imageHeight, value); }
        }

        public override void CopyContentFrom(ILantavoListEntry other)
        {
            this.CopyContentFrom(other, false);
        }

        /// <summary>
        /// Copies the other entry; with <paramref name="ignoreId"/> the own id stays.
        /// </summary>
        public void CopyContentFrom(ILantavoListEntry other, bool ignoreId)
        {
            int id = this.Id;
            base.CopyContentFrom(other);
            if (ignoreId)
                this.Id = id;
            var image = other as LantavoImageEntry;
            if (image != null)
            {
                this.RelativeFileName = image.RelativeFileName;
                this.ImageWidth = image.ImageWidth;
                this.ImageHeight = image.ImageHeight;
            }
        }

        /// <summary>
        /// True when the other entry names the same image file with the same size.
        /// </summary>
        public bool ContentEquals(LantavoImageEntry other)
        {
            return other != null
                && string.Equals(this.RelativeFileName, other.RelativeFileName, StringComparison.OrdinalIgnoreCase)
                && this.ImageWidth.Equals(other.ImageWidth)
                && this.ImageHeight.Equals(other.ImageHeight);
        }
    }
}
