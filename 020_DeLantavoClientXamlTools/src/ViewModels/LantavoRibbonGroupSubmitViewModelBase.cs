using System;
using De.DorraRo.Model;
using De.Lantavo.Client.Common;
using De.Lantavo.Client.Common.Controllers;

namespace De.Lantavo.Client.XamlTools.ViewModels
{
    /// <summary>
    /// Base of the submit ribbon group: submits the active job.
    /// </summary>
    public abstract class LantavoRibbonGroupSubmitViewModelBase : LantavoJobAwareViewModelBase
    {
        /// <summary>
        /// Initializes the view model with the controllers it works with.
        /// </summary>
        protected LantavoRibbonGroupSubmitViewModelBase(ILantavoConnectionController connectionController, ILantavoJobItemsController jobItemsController, ILantavoAuthenticationProvider authenticationProvider, ILantavoSettingController settingController, ILantavoJobQueuesController jobQueuesController, ILantavoClientSettingController<LantavoWpfClientSettingBase> clientSettingController)
            : base(jobItemsController)
        {
            this.ConnectionController = connectionController;
            this.AuthenticationProvider = authenticationProvider;
            this.SettingController = settingController;
            this.JobQueuesController = jobQueuesController;
            this.ClientSettingController = clientSettingController;
        }

        /// <summary>
        /// Gets the connection controller.
        /// </summary>
        public ILantavoConnectionController ConnectionController { get; private set; }

        /// <summary>
        /// Gets the authentication provider.
        /// </summary>
        public ILantavoAuthenticationProvider AuthenticationProvider { get; private set; }

        /// <summary>
        /// Gets the setting controller.
        /// </summary>
        public ILantavoSettingController SettingController { get; private set; }

        /// <summary>
        /// Gets the job queues controller.
        /// </summary>
        public ILantavoJobQueuesController JobQueuesController { get; private set; }

        /// <summary>
        /// Gets the client setting controller.
        /// </summary>
        public ILantavoClientSettingController<LantavoWpfClientSettingBase> ClientSettingController { get; private set; }
    }
}
