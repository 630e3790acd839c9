using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Client.XamlTools.ViewModels;
using Ninject;
using De.Lantavo.Client.Common;
using De.Lantavo.Client.XamlTools;
using De.DorraRo;

namespace De.Lantavo.Client.RichClient.ViewModels
{
    /// <summary>
    /// Represents the VM for the <see cref="De.Lantavo.Client.RichClient.Views.LantavoAppMainView"/>.
    /// </summary>
    [LantavoFeaturePart("Activated")]
    public class LantavoAppMainViewModel : LantavoAppMainViewModelBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LantavoAppMainViewModel"/> class.
        /// </summary>
        /// <param name="clientSettingController">
        /// The client setting controller.
        /// </param>
        /// <param name="connectionController">
        /// The connection Controller.
        /// </param>
        /// <param name="jobQueuesController">
        /// The controller for the job queues
        /// </param>
        /// <param name="settingController">
        /// The setting Controller.
        /// </param>
        /// <param name="featureManager">
        /// The Feature manager
        /// </param>
        [Inject]
        public LantavoAppMainViewModel(ILantavoClientSettingController<LantavoWpfClientSettingBase> clientSettingController,
                                   ILantavoConnectionController connectionController,
                                   ILantavoJobQueuesController jobQueuesController,
                                   ILantavoSettingController settingController,
                                   ILantavoFeatureManager featureManager) 
            : base(true, clientSettingController, connectionController, jobQueuesController, settingController, featureManager)
        {

        }
    }
}
