using System;
using De.DorraRo.Model;
using De.Lantavo.Client.Common;
using De.Lantavo.Client.Common.Controllers;

namespace De.Lantavo.Client.XamlTools.ViewModels
{
    /// <summary>
    /// Base of the size options ribbon group of the selected job items.
    /// </summary>
    public abstract class LantavoRibbonGroupSizeOptionsBase : LantavoJobSelectedItemsHolderViewModelBase
    {
        /// <summary>
        /// Initializes the view model with the controllers it works with.
        /// </summary>
        protected LantavoRibbonGroupSizeOptionsBase(ILantavoProviders providers)
            : base(providers)
        {
        }
    }
}
