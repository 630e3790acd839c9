/*
 * Holds the WPF client's job monitor view model. It passes its eight injected controllers and
 * providers to the base class unchanged, then calls FinishConstructor. The attribute lists the
 * three feature names this part belongs to.
 */
using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Client.XamlTools.ViewModels;
using Ninject;
using De.Lantavo.Client.Common;
using De.Lantavo.Client.XamlTools;
using De.DorraRo;

namespace De.Lantavo.Client.RichClient.ViewModels
{
    /// <summary>
    /// Represents the implementation of the job monitor VM for the wpf client.
    /// There is no need for any additional implementation here.
    /// </summary>
    [LantavoFeaturePart("QueueView", "QueueEdit", "QueueAdmin")]
    public sealed class LantavoClientJobMonitorViewModel : LantavoClientJobMonitorViewModelBase
    {
        #region Public Methods

        /// <summary>
        /// Ninject uses this constructor and resolves every parameter from its bindings.
        /// </summary>
        [Inject]
        public LantavoClientJobMonitorViewModel(ILantavoConnectionController connectionController,
                                            ILantavoJobQueuesController jobQueuesController,
                                            ILantavoSettingController settingController,
                                            ILantavoJobItemsController jobItemsController,
                                            ILantavoTargetController targetController,
                                            ILantavoScannerController scannerController,
                                            ILantavoFeatureManager featureManager,
                                            ILantavoAuthenticationProvider authenticationProvider)
            : base(connectionController, jobQueuesController, settingController, jobItemsController, targetController, scannerController, featureManager, authenticationProvider)
        {
            // Called only after the base constructor has returned, so the base state built from
            // these arguments already exists. The class is sealed, so no derived constructor runs
            // after this call.
            FinishConstructor();
        }
        #endregion
    }
}
