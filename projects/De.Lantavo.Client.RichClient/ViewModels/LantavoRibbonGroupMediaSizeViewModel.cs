using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Client.XamlTools;
using De.Lantavo.Client.XamlTools.ViewModels;
using De.DorraRo.Model;
using Ninject;

namespace De.Lantavo.Client.RichClient.ViewModels
  {
  /// <summary>
  /// Media size ribbon tab
  /// </summary>
  [LantavoFeaturePart("Activated")]
  public class LantavoRibbonGroupMediaSizeViewModel : LantavoRibbonGroupMediaSizeViewModelBase
    {
    /// <summary>
    /// Initializes a new instance of the <see cref="LantavoRibbonGroupMediaSizeViewModel"/> class.
    /// </summary>
    /// <param name="targetController"></param>
    /// <param name="providers"></param>
    [Inject]
    public LantavoRibbonGroupMediaSizeViewModel(ILantavoTargetController targetController, ILantavoProviders providers)
      : base(targetController, providers)
      {
      }
    }
  }
