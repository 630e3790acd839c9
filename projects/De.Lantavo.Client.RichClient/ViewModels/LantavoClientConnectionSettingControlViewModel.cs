/*
 * Specializes the shared connection-settings view model for LantavoImageProClientSetting, with
 * Ninject supplying the settings controller through the constructor.
 */
using System;
using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Client.XamlTools.ViewModels;
using Ninject;

namespace De.Lantavo.Client.RichClient.ViewModels
{
    public class LantavoClientConnectionSettingControlViewModel : LantavoClientConnectionSettingControlViewModelBase<LantavoImageProClientSetting>
    {
        [Inject]
        public LantavoClientConnectionSettingControlViewModel(ILantavoClientSettingController<LantavoImageProClientSetting> clientSettingController) 
            : base(clientSettingController)
        {
            // This runs after the base constructor has already received the argument, and a null
            // controller still ends construction with ArgumentNullException.
            if(clientSettingController == null)
                throw new ArgumentNullException("clientSettingController");
        }
    }
}
