using System;
using De.DorraRo.Model;
using De.Lantavo.Client.Common;
using De.Lantavo.Client.Common.Controllers;

namespace De.Lantavo.Client.XamlTools.ViewModels
{
    /// <summary>
    /// Base of the media size ribbon group of the selected job items.
    /// </summary>
    public abstract class LantavoRibbonGroupMediaSizeViewModelBase : LantavoJobSelectedItemsHolderViewModelBase
    {
        /// <summary>
        /// Initializes the view model with the controllers it works with.
        /// </summary>
        protected LantavoRibbonGroupMediaSizeViewModelBase(ILantavoTargetController targetController, ILantavoProviders providers)
            : base(providers)
        {
            this.TargetController = targetController;
        }

        /// <summary>
        /// Gets the target controller.
        /// </summary>
        public ILantavoTargetController TargetController { get; private set; }
    }
}
