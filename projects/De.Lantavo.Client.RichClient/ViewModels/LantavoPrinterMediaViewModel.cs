/*
 * Subclasses the printer-media base without adding members, passing the providers through, and is
 * tagged with the "Activated" feature part.
 */
using De.Lantavo.Client.XamlTools;
using De.Lantavo.Client.XamlTools.ViewModels;
using De.DorraRo.Model;

namespace De.Lantavo.Client.RichClient.ViewModels
{
    [LantavoFeaturePart("Activated")]
    public class LantavoPrinterMediaViewModel: LantavoPrinterMediaViewModelBase
    {
        public LantavoPrinterMediaViewModel(ILantavoProviders providers)
            : base(providers)
        {
        }
    }
}
