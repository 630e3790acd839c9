/*
 * Sealed rich-client job store view model that takes eight controllers and providers through
 * Ninject and passes all of them unchanged to the shared base class. Once the base constructor has
 * run, it completes construction with a single call.
 */
using Ninject;
using De.Lantavo.Client.XamlTools;
using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Client.XamlTools.ViewModels;
using De.Lantavo.Client.Common;


namespace De.Lantavo.Client.RichClient.ViewModels
{
    /// <summary>
    /// Attaches the three queue feature names given here to this view model.
    /// </summary>
    [LantavoFeaturePart(new string[] { "QueueView", "QueueEdit", "QueueAdmin" })]
    public sealed class LantavoClientJobStoreViewModel : LantavoClientJobStoreViewModelBase
    {
        // Ninject builds this type through the constructor marked with this attribute.
        [Inject]
        public LantavoClientJobStoreViewModel(
            ILantavoConnectionController connectionController, ILantavoJobQueuesController jobQueuesController, ILantavoSettingController settingController,
            ILantavoJobItemsController jobItemsController, ILantavoTargetController targetController, ILantavoScannerController scannerController,
            ILantavoFeatureManager featureManager, ILantavoAuthenticationProvider authenticationProvider)
            : base(
            connectionController, jobQueuesController, settingController, jobItemsController, targetController, scannerController,
            featureManager, authenticationProvider)
        {
            // This is the last step here, so it runs only after the base constructor has received
            // all eight dependencies; because the class is sealed, no derived constructor can run
            // after it.
            FinishConstructor();
        }
    }
}
