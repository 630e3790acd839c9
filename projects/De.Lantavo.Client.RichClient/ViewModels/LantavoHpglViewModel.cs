/*
 * Hpgl view model that only forwards its providers to the base class.
 */
namespace De.Lantavo.Client.RichClient.ViewModels {
  using De.Lantavo.Client.XamlTools;
  using De.Lantavo.Client.XamlTools.ViewModels;
  using De.DorraRo.Model;

  using Ninject;


  /// <summary>
  /// Marked with the Activated feature name.
  /// </summary>
  [LantavoFeaturePart(
    "Activated")]
  public class LantavoHpglViewModel : LantavoHpglViewModelBase {
    // ReSharper disable RedundantBaseConstructorCall
    [Inject]
    public LantavoHpglViewModel(ILantavoProviders providers)
      : base(providers) {
      // ReSharper restore RedundantBaseConstructorCall
    }
  }
}
