using System;
using De.DorraRo.Model;
using De.Lantavo.Client.Common;
using De.Lantavo.Client.Common.Controllers;

namespace De.Lantavo.Client.XamlTools.ViewModels
{
    /// <summary>
    /// Base of the information view of the active job.
    /// </summary>
    public abstract class LantavoClientJobInformationViewModelBase : LantavoJobAwareViewModelBase
    {
        /// <summary>
        /// Initializes the view model with the controllers it works with.
        /// </summary>
        protected LantavoClientJobInformationViewModelBase(ILantavoJobItemsController jobItemsController, ILantavoPageSizeProvider pageSizeProvider, ILantavoSettingController settingController)
            : base(jobItemsController)
        {
            this.PageSizeProvider = pageSizeProvider;
            this.SettingController = settingController;
        }

        /// <summary>
        /// Gets the page size provider.
        /// </summary>
        public ILantavoPageSizeProvider PageSizeProvider { get; private set; }

        /// <summary>
        /// Gets the setting controller.
        /// </summary>
        public ILantavoSettingController SettingController { get; private set; }
    }
}
