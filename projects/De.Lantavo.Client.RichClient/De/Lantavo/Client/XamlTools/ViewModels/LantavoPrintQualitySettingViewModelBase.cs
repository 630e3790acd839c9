using System;
using De.DorraRo.Model;
using De.Lantavo.Client.Common;
using De.Lantavo.Client.Common.Controllers;

namespace De.Lantavo.Client.XamlTools.ViewModels
{
    /// <summary>
    /// Base of the print quality setting view model of the selected job items.
    /// </summary>
    public abstract class LantavoPrintQualitySettingViewModelBase : LantavoJobSelectedItemsHolderViewModelBase
    {
        /// <summary>
        /// Initializes the view model with the controllers it works with.
        /// </summary>
        protected LantavoPrintQualitySettingViewModelBase(ILantavoProviders providers)
            : base(providers)
        {
        }

        /// <summary>
        /// Gets or sets the print quality preset chosen for the selection, or null when its setting is personal.
        /// </summary>
        public LantavoPrintQualityPreset SelectedPrintQualityPreset
        {
            get { return this.selectedPrintQualityPreset; }
            set { this.Set(nameof(this.SelectedPrintQualityPreset), ref this.selectedPrintQualityPreset, value); }
        }

        private LantavoPrintQualityPreset selectedPrintQualityPreset;
    }
}
