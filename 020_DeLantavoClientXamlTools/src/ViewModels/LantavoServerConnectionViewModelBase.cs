using System;
using De.DorraRo.Model;
using De.Lantavo.Client.Common;
using De.Lantavo.Client.Common.Controllers;

namespace De.Lantavo.Client.XamlTools.ViewModels
{
    /// <summary>
    /// Base of the server connection view: logs on to the active connection setting and off.
    /// </summary>
    public abstract class LantavoServerConnectionViewModelBase<T> : LantavoControlViewModel
        where T : LantavoWpfClientSettingBase

    {
        /// <summary>
        /// Initializes the view model with the controllers it works with.
        /// </summary>
        protected LantavoServerConnectionViewModelBase(ILantavoClientSettingController<T> clientSettingController, ILantavoConnectionController connectionController)
            : base()
        {
            this.ClientSettingController = clientSettingController;
            this.ConnectionController = connectionController;
        }

        /// <summary>
        /// Gets the client setting controller.
        /// </summary>
        public ILantavoClientSettingController<T> ClientSettingController { get; private set; }

        /// <summary>
        /// Gets the connection controller.
        /// </summary>
        public ILantavoConnectionController ConnectionController { get; private set; }
    }
}
