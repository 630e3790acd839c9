/*
 * Manipulate ribbon group view model: Ninject supplies the target controller, feature manager and
 * providers, and all three go unchanged to the base class.
 */
namespace De.Lantavo.Client.RichClient.ViewModels {
  using De.Lantavo.Client.Common.Controllers;
  using De.Lantavo.Client.XamlTools;
  using De.Lantavo.Client.XamlTools.ViewModels;
  using De.DorraRo.Model;

  using Ninject;

  [LantavoFeaturePart(
    "Activated")]
  public class LantavoRibbonGroupManipulateViewModel : LantavoRibbonGroupManipulateViewModelBase {
    /// <summary>
    /// The Inject attribute marks this constructor for Ninject.
    /// </summary>
    [Inject]
    public LantavoRibbonGroupManipulateViewModel(
      ILantavoTargetController targetController,
      ILantavoFeatureManager featureManager,
      ILantavoProviders providers)
      : base(targetController, featureManager, providers) {
    }
  }
}
