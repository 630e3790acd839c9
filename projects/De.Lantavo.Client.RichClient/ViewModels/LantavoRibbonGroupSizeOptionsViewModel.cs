/*
 * An injectable size-options ribbon group view model that adds only a constructor passing the
 * providers to LantavoRibbonGroupSizeOptionsBase, and that is marked as an activated feature part.
 */
using System.Diagnostics.CodeAnalysis;
using De.Lantavo.Client.Common;
using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Client.XamlTools;
using De.Lantavo.Client.XamlTools.ViewHelpers;
using De.Lantavo.Client.XamlTools.ViewModels;
using De.DorraRo;
using De.DorraRo.Model;
using Ninject;

namespace De.Lantavo.Client.RichClient.ViewModels
{
   [LantavoFeaturePart(LantavoFeatureActivation.Activated)]
   public class LantavoRibbonGroupSizeOptionsViewModel : LantavoRibbonGroupSizeOptionsBase
   {
      #region Constructors

      /// <summary>
      /// Ninject uses this constructor to supply the providers. All behaviour comes from the base
      /// class.
      /// </summary>
      [Inject]
      public LantavoRibbonGroupSizeOptionsViewModel(ILantavoProviders providers)
         : base(providers)
      {
      }

      #endregion
   }
}
