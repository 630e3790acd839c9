/*
 * An injectable template ribbon group view model that adds only a constructor and is marked as an
 * activated feature part. All behaviour comes from LantavoRibbonGroupTemplateViewModelBase.
 */
using System.Diagnostics.CodeAnalysis;
using De.Lantavo.Client.Common;
using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Client.XamlTools;
using De.Lantavo.Client.XamlTools.ViewModels;
using De.DorraRo;
using De.DorraRo.Model;
using Ninject;

namespace De.Lantavo.Client.RichClient.ViewModels
{
   [LantavoFeaturePart(LantavoFeatureActivation.Activated)]
   public class LantavoRibbonGroupTemplateViewModel : LantavoRibbonGroupTemplateViewModelBase
   {
      #region Constructors

      /// <summary>
      /// Ninject resolves each dependency, and the constructor passes them to the base class
      /// unchanged and in the same order.
      /// </summary>
      [Inject]
      public LantavoRibbonGroupTemplateViewModel(ILantavoJobItemsController jobItemsController, ILantavoJobTemplateSubsetProvider jobTemplateSubsetProvider, ILantavoAuthenticationProvider authenticationProvider, ILantavoFeatureManager featureManager, ILantavoProviders providers)
         : base(jobItemsController, jobTemplateSubsetProvider, authenticationProvider, featureManager, providers)
      {
      }

      #endregion
   }
}
