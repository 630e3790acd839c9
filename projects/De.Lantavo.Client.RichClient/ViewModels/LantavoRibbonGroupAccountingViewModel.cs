/*
 * Subclasses the accounting ribbon-group base without adding members. Through the [Inject]
 * constructor, Ninject supplies the user-accounting, connection and job-items controllers plus the
 * providers, and all four go to the base in that order. The class carries the "Activated"
 * feature-part tag.
 */
using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Client.XamlTools;
using De.Lantavo.Client.XamlTools.ViewModels;
using De.DorraRo.Model;
using Ninject;

namespace De.Lantavo.Client.RichClient.ViewModels
{
    [LantavoFeaturePart("Activated")]
    public class LantavoRibbonGroupAccountingViewModel : LantavoRibbonGroupAccountingViewModelBase
    {
        [Inject]
        public LantavoRibbonGroupAccountingViewModel(ILantavoUserAccountingController userAccountingController,
            ILantavoConnectionController connectionController,
            ILantavoJobItemsController jobItemsController,
            ILantavoProviders providers)
            : base(userAccountingController, connectionController, jobItemsController, providers)
        {                        
        }
    }
}
