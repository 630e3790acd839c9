using System;
using De.DorraRo.Model;
using De.Lantavo.Client.Common;
using De.Lantavo.Client.Common.Controllers;

namespace De.Lantavo.Client.XamlTools.ViewModels
{
    /// <summary>
    /// Base of the main window's view model: connection, queues, settings and features of the program.
    /// </summary>
    public abstract class LantavoAppMainViewModelBase : LantavoControlViewModel
    {
        /// <summary>
        /// Initializes the view model with the controllers it works with.
        /// </summary>
        protected LantavoAppMainViewModelBase(bool isMainView, ILantavoClientSettingController<LantavoWpfClientSettingBase> clientSettingController, ILantavoConnectionController connectionController, ILantavoJobQueuesController jobQueuesController, ILantavoSettingController settingController, ILantavoFeatureManager featureManager)
            : base()
        {
            this.IsMainView = isMainView;
            this.ClientSettingController = clientSettingController;
            this.ConnectionController = connectionController;
            this.JobQueuesController = jobQueuesController;
            this.SettingController = settingController;
            this.FeatureManager = featureManager;
        }

        /// <summary>
        /// Gets the is main view.
        /// </summary>
        public bool IsMainView { get; private set; }

        /// <summary>
        /// Gets the client setting controller.
        /// </summary>
        public ILantavoClientSettingController<LantavoWpfClientSettingBase> ClientSettingController { get; private set; }

        /// <summary>
        /// Gets the connection controller.
        /// </summary>
        public ILantavoConnectionController ConnectionController { get; private set; }

        /// <summary>
        /// Gets the job queues controller.
        /// </summary>
        public ILantavoJobQueuesController JobQueuesController { get; private set; }

        /// <summary>
        /// Gets the setting controller.
        /// </summary>
        public ILantavoSettingController SettingController { get; private set; }

        /// <summary>
        /// Gets the feature manager.
        /// </summary>
        public ILantavoFeatureManager FeatureManager { get; private set; }
    }
}
