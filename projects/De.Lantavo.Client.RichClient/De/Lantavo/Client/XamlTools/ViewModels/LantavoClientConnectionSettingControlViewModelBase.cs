using System;
using De.DorraRo.Model;
using De.Lantavo.Client.Common;
using De.Lantavo.Client.Common.Controllers;

namespace De.Lantavo.Client.XamlTools.ViewModels
{
    /// <summary>
    /// Base of the connection settings view: the client setting's connection settings.
    /// </summary>
    public abstract class LantavoClientConnectionSettingControlViewModelBase<T> : LantavoControlViewModel
        where T : LantavoWpfClientSettingBase

    {
        /// <summary>
        /// Initializes the view model with the controllers it works with.
        /// </summary>
        protected LantavoClientConnectionSettingControlViewModelBase(ILantavoClientSettingController<T> clientSettingController)
            : base()
        {
            this.ClientSettingController = clientSettingController;
        }

        /// <summary>
        /// Gets the client setting controller.
        /// </summary>
        public ILantavoClientSettingController<T> ClientSettingController { get; private set; }
    }
}
