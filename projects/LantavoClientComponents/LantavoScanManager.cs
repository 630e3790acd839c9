namespace De.Lantavo.Client.Common
{
    using System;
    using System.ComponentModel;
    using De.DorraRo;

    /// <summary>
    /// Keeps the preview of a running scan: the scan lines received so far become the image of
    /// <see cref="ImageSource"/> (made by the derived class) and the document size is known from the start.
    /// </summary>
    /// <typeparam name="T">The image type.</typeparam>
    public abstract class LantavoScanManager<T> : ILantavoScanPreviewManager<T>
    {
        private T _imageSource;
        private uint _currentHeight;

        /// <inheritdoc />
        public event PropertyChangedEventHandler PropertyChanged;

        /// <inheritdoc />
        public T ImageSource
        {
            get { return this._imageSource; }
            protected set
            {
                this._imageSource = value;
                this.OnPropertyChanged(nameof(this.ImageSource));
            }
        }

        /// <inheritdoc />
        public double DocumentWidth { get; private set; }

        /// <inheritdoc />
        public double DocumentHeight { get; private set; }

        /// <inheritdoc />
        public uint CurrentHeight
        {
            get { return this._currentHeight; }
            private set
            {
                this._currentHeight = value;
                this.OnPropertyChanged(nameof(this.CurrentHeight));
            }
        }

        /// <inheritdoc />
        /// <param name="imageData">The rows received so far, <see cref="LantavoPreviewInfoResponse.BytesPerRow"/> bytes each.</param>
        /// <param name="previewInfo">The format of the rows.</param>
        /// <param name="documentWidth">The width of the document.</param>
        /// <param name="documentHeight">The height of the document.</param>
        public void UpdatePreview(byte[] imageData, LantavoPreviewInfoResponse previewInfo, double documentWidth, double documentHeight)
        {
            if (imageData == null) throw new ArgumentNullException(nameof(imageData));
            if (previewInfo == null) throw new ArgumentNullException(nameof(previewInfo));

            this.DocumentWidth = documentWidth;
            this.DocumentHeight = documentHeight;
            var imageHeight = previewInfo.BytesPerRow > 0 ? (uint)(imageData.Length / previewInfo.BytesPerRow) : 0;
            this.CreateImageSource(imageData, imageHeight, previewInfo);
            this.CurrentHeight = imageHeight;
        }

        /// <summary>
        /// Makes <see cref="ImageSource"/> from the rows.
        /// </summary>
        protected abstract void CreateImageSource(byte[] imageData, uint imageHeight, LantavoPreviewInfoResponse currentPreviewInfo);

        /// <summary>
        /// Raises <see cref="PropertyChanged"/>.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
