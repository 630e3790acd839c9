using System.ComponentModel;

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
    }
}
