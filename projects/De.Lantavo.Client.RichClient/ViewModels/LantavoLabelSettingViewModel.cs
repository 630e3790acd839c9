/*
 * Subclasses the selected-job-items holder base, passing the providers straight through and adding
 * no members of its own.
 */
using De.Lantavo.Client.XamlTools.ViewModels;
using De.DorraRo.Model;

namespace De.Lantavo.Client.RichClient.ViewModels
{
    public class LantavoLabelSettingViewModel : LantavoJobSelectedItemsHolderViewModelBase
    {
        public LantavoLabelSettingViewModel(ILantavoProviders providers)
            : base(providers)
        {
        }
   
    }
}
