using System.ComponentModel;
using De.DorraRo;

namespace De.Lantavo.Client.Common
{
    /// <summary>
    /// T is the image type exposed through ImageSource; changes are signalled through
    /// INotifyPropertyChanged.
    /// </summary>
    public interface ILantavoScanPreviewManager<T>:INotifyPropertyChanged

    {
        T ImageSource { get; }

        double DocumentWidth { get; }

        double DocumentHeight { get; }

        uint CurrentHeight { get; }

        /// <summary>
        /// Shows the scan lines received so far of a document of the size (mm).
        /// </summary>
        void UpdatePreview(byte[] imageData, LantavoPreviewInfoResponse previewInfo, double documentWidth, double documentHeight);
    }
}
