using System;
using De.DorraRo.Model;
using De.Lantavo.Client.Common;
using De.Lantavo.Client.Common.Controllers;

namespace De.Lantavo.Client.XamlTools.ViewModels
{
    /// <summary>
    /// Base of the job settings ribbon group of the active job.
    /// </summary>
    public abstract class LantavoRibbonGroupJobSettingsViewModelBase : LantavoJobAwareViewModelBase
    {
        /// <summary>
        /// Initializes the view model with the controllers it works with.
        /// </summary>
        protected LantavoRibbonGroupJobSettingsViewModelBase(ILantavoJobItemsController jobItemsController, ILantavoUserAccountingController userAccountingController, ILantavoClientSettingController<LantavoWpfClientSettingBase> clientSettingController)
            : base(jobItemsController)
        {
            this.UserAccountingController = userAccountingController;
            this.ClientSettingController = clientSettingController;
        }

        /// <summary>
        /// Gets the user accounting controller.
        /// </summary>
        public ILantavoUserAccountingController UserAccountingController { get; private set; }

        /// <summary>
        /// Gets the client setting controller.
        /// </summary>
        public ILantavoClientSettingController<LantavoWpfClientSettingBase> ClientSettingController { get; private set; }
    

        /// <summary>
        /// Gets or sets whether the copies of the current job are collated.
        /// </summary>
        public bool SetCollate
        {
            get
            {
                return this.CurrentJobItem != null && this.CurrentJobItem.SetCollate;
            }

            set
            {
                if (this.CurrentJobItem != null && this.CurrentJobItem.SetCollate != value)
                {
                    this.CurrentJobItem.SetCollate = value;
                    this.RaisePropertyChanged(nameof(this.SetCollate));
                }
            }
        }
    }
}
