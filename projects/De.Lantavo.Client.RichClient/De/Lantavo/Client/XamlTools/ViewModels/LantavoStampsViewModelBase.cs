using System;
using De.DorraRo;
using De.DorraRo.Model;
using De.Lantavo.Client.Common;
using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Client.XamlTools.ViewHelpers;

namespace De.Lantavo.Client.XamlTools.ViewModels
{
    /// <summary>
    /// Base of the stamp view model of the selected job items.
    /// </summary>
    public abstract class LantavoStampsViewModelBase : LantavoJobSelectedItemsHolderViewModelBase
    {
        /// <summary>
        /// Initializes the view model with the controllers it works with.
        /// </summary>
        protected LantavoStampsViewModelBase(ILantavoProviders providers)
            : base(providers)
        {
            this.StampPresetsWrapper = new LantavoSynchronizedCollectionHolder<LantavoStampPreset, LantavoCheckablePreset<LantavoStampPreset>>(
                x => new LantavoCheckablePreset<LantavoStampPreset>(x, this.SelectedItemsHolder.UnitaryStamp), x => x.Value, null)
            {
                SourceItems = providers?.StampPresetProvider?.ActiveListEntries
            };
        }

        /// <summary>
        /// Gets the active stamp presets to choose from, with the chosen one.
        /// </summary>
        public LantavoSynchronizedCollectionHolder<LantavoStampPreset, LantavoCheckablePreset<LantavoStampPreset>> StampPresetsWrapper { get; }

        /// <summary>
        /// Stops following the stamp presets.
        /// </summary>
        public override void Cleanup()
        {
            this.StampPresetsWrapper.Cleanup();
            base.Cleanup();
        }
    }
}
