using System;
using De.DorraRo.Model;
using De.Lantavo.Client.Common;
using De.Lantavo.Client.Common.Controllers;

namespace De.Lantavo.Client.XamlTools.ViewModels
{
    /// <summary>
    /// Base of the HP-GL setting view model of the selected job items.
    /// </summary>
    public abstract class LantavoHpglViewModelBase : LantavoJobSelectedItemsHolderViewModelBase
    {
        /// <summary>
        /// Initializes the view model with the controllers it works with.
        /// </summary>
        protected LantavoHpglViewModelBase(ILantavoProviders providers)
            : base(providers)
        {
        }
    }
}
