using System;
using De.DorraRo.Model;
using De.Lantavo.Client.Common;
using De.Lantavo.Client.Common.Controllers;

namespace De.Lantavo.Client.XamlTools.ViewModels
{
    /// <summary>
    /// Base of the finishing (folding) setting view model of the selected job items.
    /// </summary>
    public abstract class LantavoFinishingViewModelBase : LantavoJobSelectedItemsHolderViewModelBase
    {
        /// <summary>
        /// Initializes the view model with the controllers it works with.
        /// </summary>
        protected LantavoFinishingViewModelBase(ILantavoProviders providers)
            : base(providers)
        {
        }
    }
}
