using System;
using De.DorraRo.Model;
using De.Lantavo.Client.Common;
using De.Lantavo.Client.Common.Controllers;

namespace De.Lantavo.Client.XamlTools.ViewModels
{
    /// <summary>
    /// Base of the roll preview.
    /// </summary>
    public abstract class LantavoRollPreviewViewModelBase : LantavoControlViewModel
    {
        /// <summary>
        /// Initializes the view model with the controllers it works with.
        /// </summary>
        protected LantavoRollPreviewViewModelBase(ILantavoSettingController settingController)
            : base()
        {
            this.SettingController = settingController;
        }

        /// <summary>
        /// Gets the setting controller.
        /// </summary>
        public ILantavoSettingController SettingController { get; private set; }
    }
}
