/*
 * Concrete job history view model: Ninject supplies eight controllers and providers, the
 * constructor passes them unchanged to the base class, and then it calls the base's
 * FinishConstructor.
 */
namespace De.Lantavo.Client.RichClient.ViewModels {
  using De.Lantavo.Client.Common;
  using De.Lantavo.Client.Common.Controllers;
  using De.Lantavo.Client.XamlTools;
  using De.Lantavo.Client.XamlTools.ViewModels;
  using De.DorraRo;

  using Ninject;

  /// <summary>
  /// Ties this view model to the QueueView, QueueEdit and QueueAdmin feature names.
  /// </summary>
  [LantavoFeaturePart("QueueView", "QueueEdit", "QueueAdmin")]
  public sealed class LantavoClientJobHistoryViewModel : LantavoClientJobHistoryViewModelBase {
    [Inject]
    public LantavoClientJobHistoryViewModel(ILantavoConnectionController connectionController, ILantavoJobQueuesController jobQueuesController,
      ILantavoSettingController settingController, ILantavoJobItemsController jobItemsController, ILantavoTargetController targetController, ILantavoScannerController scannerController, ILantavoFeatureManager featureManager, ILantavoAuthenticationProvider authenticationProvider)
      : base(connectionController, jobQueuesController, settingController, jobItemsController, targetController, scannerController, featureManager, authenticationProvider)
    {
      // The base constructor has already stored every dependency by this point, so
      // FinishConstructor must stay the last step.
      base.FinishConstructor();
    }
  }
}
