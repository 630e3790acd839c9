using System;
using De.DorraRo.Model;
using De.Lantavo.Client.Common;
using De.Lantavo.Client.Common.Controllers;

namespace De.Lantavo.Client.XamlTools.ViewModels
{
    /// <summary>
    /// Base of the scaling and placement view model of the selected job items.
    /// </summary>
    public abstract class LantavoScalingPlacementViewModelBase : LantavoJobSelectedItemsHolderViewModelBase
    {
        /// <summary>
        /// Initializes the view model with the controllers it works with.
        /// </summary>
        protected LantavoScalingPlacementViewModelBase(ILantavoPageSizeProvider pageSizeProvider, ILantavoScaleFactorsProvider scaleFactorsProvider, ILantavoProviders providers)
            : base(providers)
        {
            this.PageSizeProvider = pageSizeProvider;
            this.ScaleFactorsProvider = scaleFactorsProvider;
        }

        /// <summary>
        /// Gets the page size provider.
        /// </summary>
        public ILantavoPageSizeProvider PageSizeProvider { get; private set; }

        /// <summary>
        /// Gets the scale factors provider.
        /// </summary>
        public ILantavoScaleFactorsProvider ScaleFactorsProvider { get; private set; }
    }
}
