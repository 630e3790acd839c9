/*
 * Finishing view model that passes its providers straight to the base class and adds no behavior.
 */
namespace De.Lantavo.Client.RichClient.ViewModels {
  using De.Lantavo.Client.XamlTools;
  using De.Lantavo.Client.XamlTools.ViewModels;
  using De.DorraRo.Model;

  /// <summary>
  /// Tied to the Folding feature name.
  /// </summary>
  [LantavoFeaturePart(
    "Folding")]
  public class LantavoFinishingViewModel : LantavoFinishingViewModelBase {
    public LantavoFinishingViewModel(ILantavoProviders providers)
      : base(providers) {
    }
  }
}
