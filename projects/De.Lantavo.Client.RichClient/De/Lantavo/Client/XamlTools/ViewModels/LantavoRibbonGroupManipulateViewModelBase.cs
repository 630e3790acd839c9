using System;
using De.DorraRo.Model;
using De.Lantavo.Client.Common;
using De.Lantavo.Client.Common.Controllers;

namespace De.Lantavo.Client.XamlTools.ViewModels
{
    /// <summary>
    /// Base of the manipulate (rotate, mirror) ribbon group of the selected job items.
    /// </summary>
    public abstract class LantavoRibbonGroupManipulateViewModelBase : LantavoJobSelectedItemsHolderViewModelBase
    {
        /// <summary>
        /// Initializes the view model with the controllers it works with.
        /// </summary>
        protected LantavoRibbonGroupManipulateViewModelBase(ILantavoTargetController targetController, ILantavoFeatureManager featureManager, ILantavoProviders providers)
            : base(providers)
        {
            this.TargetController = targetController;
            this.FeatureManager = featureManager;
        }

        /// <summary>
        /// Gets the target controller.
        /// </summary>
        public ILantavoTargetController TargetController { get; private set; }

        /// <summary>
        /// Gets the feature manager.
        /// </summary>
        public ILantavoFeatureManager FeatureManager { get; private set; }
    }
}
