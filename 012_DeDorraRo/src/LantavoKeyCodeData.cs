using System.ComponentModel;
using System.Runtime.Serialization;

namespace De.DorraRo
{
  /// <summary>
  /// The licence data the server reports: the key code it holds (null when none is entered).
  /// Clients watch KeyCode to notice a licence change.
  /// </summary>
  [DataContract]
  public class LantavoKeyCodeData : INotifyPropertyChanged
  {
    private string _keyCode;

    public event PropertyChangedEventHandler PropertyChanged;

    [DataMember]
    public string KeyCode
    {
      get { return _keyCode; }
      set
      {
        if (_keyCode == value)
        {
          return;
        }

        _keyCode = value;
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(KeyCode)));
      }
    }
  }
}
