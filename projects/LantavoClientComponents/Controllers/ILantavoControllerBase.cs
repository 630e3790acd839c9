namespace De.Lantavo.Client.Common.Controllers
{
    using System.ComponentModel;

    /// <summary>
    /// A controller that notifies about its property changes.
    /// </summary>
    public interface ILantavoControllerBase : INotifyPropertyChanged
    {
        /// <summary>
        /// Gets whether the controller has loaded its data at least once.
        /// </summary>
        bool IsInitialized { get; }
    }
}
