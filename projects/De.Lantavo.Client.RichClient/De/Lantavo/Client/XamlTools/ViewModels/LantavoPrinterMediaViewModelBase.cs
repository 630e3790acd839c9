using System;
using De.DorraRo.Model;
using De.Lantavo.Client.Common;
using De.Lantavo.Client.Common.Controllers;

namespace De.Lantavo.Client.XamlTools.ViewModels
{
    /// <summary>
    /// Base of the printer media view model of the selected job items.
    /// </summary>
    public abstract class LantavoPrinterMediaViewModelBase : LantavoJobSelectedItemsHolderViewModelBase
    {
        /// <summary>
        /// Initializes the view model with the controllers it works with.
        /// </summary>
        protected LantavoPrinterMediaViewModelBase(ILantavoProviders providers)
            : base(providers)
        {
        }
    }
}
