using System;
using De.DorraRo.Model;
using De.Lantavo.Client.Common;
using De.Lantavo.Client.Common.Controllers;

namespace De.Lantavo.Client.XamlTools.ViewModels
{
    /// <summary>
    /// Base of the accounting ribbon group of the active job.
    /// </summary>
    public abstract class LantavoRibbonGroupAccountingViewModelBase : LantavoJobAwareViewModelBase
    {
        /// <summary>
        /// Initializes the view model with the controllers it works with.
        /// </summary>
        protected LantavoRibbonGroupAccountingViewModelBase(ILantavoUserAccountingController userAccountingController, ILantavoConnectionController connectionController, ILantavoJobItemsController jobItemsController, ILantavoProviders providers)
            : base(jobItemsController)
        {
            this.UserAccountingController = userAccountingController;
            this.ConnectionController = connectionController;
            this.Providers = providers;
        }

        /// <summary>
        /// Gets the user accounting controller.
        /// </summary>
        public ILantavoUserAccountingController UserAccountingController { get; private set; }

        /// <summary>
        /// Gets the connection controller.
        /// </summary>
        public ILantavoConnectionController ConnectionController { get; private set; }

        /// <summary>
        /// Gets the providers.
        /// </summary>
        public ILantavoProviders Providers { get; private set; }
    }
}
