using System;
using De.DorraRo.Model;
using De.Lantavo.Client.Common;
using De.Lantavo.Client.Common.Controllers;

namespace De.Lantavo.Client.XamlTools.ViewModels
{
    /// <summary>
    /// Base of the preview of the selected job area.
    /// </summary>
    public abstract class LantavoAreaPreviewViewModelBase : LantavoControlViewModel
    {
        /// <summary>
        /// Initializes the view model with the controllers it works with.
        /// </summary>
        protected LantavoAreaPreviewViewModelBase(ILantavoClientSettingController<LantavoWpfClientSettingBase> clientSettingController, ILantavoTargetController targetController)
            : base()
        {
            this.ClientSettingController = clientSettingController;
            this.TargetController = targetController;
        }

        /// <summary>
        /// Gets the client setting controller.
        /// </summary>
        public ILantavoClientSettingController<LantavoWpfClientSettingBase> ClientSettingController { get; private set; }

        /// <summary>
        /// Gets the target controller.
        /// </summary>
        public ILantavoTargetController TargetController { get; private set; }
    }
}
