/*
 * Subclasses the panel-settings base without adding members, passing the providers through, and is
 * tagged with the "Paneling" feature part.
 */
using De.Lantavo.Client.XamlTools;
using De.Lantavo.Client.XamlTools.ViewModels;
using De.DorraRo.Model;

namespace De.Lantavo.Client.RichClient.ViewModels
{
    [LantavoFeaturePart("Paneling")]
    public class LantavoPanelSettingViewModel : LantavoPanelSettingViewModelBase
    {
        public LantavoPanelSettingViewModel(ILantavoProviders providers)
            : base(providers)
        {
        }
    }
}
