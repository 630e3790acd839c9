using System;
using De.DorraRo.Model;
using De.Lantavo.Client.Common;
using De.Lantavo.Client.Common.Controllers;

namespace De.Lantavo.Client.XamlTools.ViewModels
{
    /// <summary>
    /// Base of the server status view: connection state and transfers.
    /// </summary>
    public abstract class LantavoServerStatusViewModelBase : LantavoControlViewModel
    {
        /// <summary>
        /// Initializes the view model with the controllers it works with.
        /// </summary>
        protected LantavoServerStatusViewModelBase(ILantavoConnectionController connectionController, ILantavoJobItemsController jobItemsController, ILantavoFileTransferController fileTransferController)
            : base()
        {
            this.ConnectionController = connectionController;
            this.JobItemsController = jobItemsController;
            this.FileTransferController = fileTransferController;
            connectionController.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == nameof(ILantavoConnectionController.ServerStatusTextTuple))
                {
                    RaisePropertyChanged(nameof(ServerStatusText));
                }
            };
        }

        /// <summary>
        /// Gets the connection controller's server status as text.
        /// </summary>
        public string ServerStatusText => LocalizedTexts.Format(ConnectionController.ServerStatusTextTuple);

        /// <summary>
        /// Gets the connection controller.
        /// </summary>
        public ILantavoConnectionController ConnectionController { get; private set; }

        /// <summary>
        /// Gets the job items controller.
        /// </summary>
        public ILantavoJobItemsController JobItemsController { get; private set; }

        /// <summary>
        /// Gets the file transfer controller.
        /// </summary>
        public ILantavoFileTransferController FileTransferController { get; private set; }
    }
}
