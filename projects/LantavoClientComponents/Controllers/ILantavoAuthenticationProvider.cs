namespace De.Lantavo.Client.Common.Controllers
{
    using System.ComponentModel;
    using De.DorraRo.Model;

    /// <summary>
    /// The authentication of the user logged on at the client; changes are announced by PropertyChanged.
    /// </summary>
    public interface ILantavoAuthenticationProvider : INotifyPropertyChanged
    {
        LantavoAuthenticationContainer Authentication { get; }
    }
}
