/*
 * Subclasses the technical-label settings base without adding members; Ninject injects the
 * providers, which pass straight through, and the class is tagged "Activated".
 */
using De.Lantavo.Client.XamlTools;
using De.Lantavo.Client.XamlTools.ViewModels;
using De.DorraRo.Model;
using Ninject;

namespace De.Lantavo.Client.RichClient.ViewModels
{
    [LantavoFeaturePart("Activated")]
    public class LantavoTechnicalLabelSettingViewModel : LantavoTechnicalLabelSettingViewModelBase
    {
        [Inject]
        public LantavoTechnicalLabelSettingViewModel(ILantavoProviders providers) : base(providers)
        {
        }
    }
}
