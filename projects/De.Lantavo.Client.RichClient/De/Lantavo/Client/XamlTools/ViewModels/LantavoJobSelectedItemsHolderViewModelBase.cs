using System;
using System.Linq;
using De.DorraRo.Model;
using De.Lantavo.Client.XamlTools.ViewModelHelpers;

namespace De.Lantavo.Client.XamlTools.ViewModels
{
    /// <summary>
    /// Base of the view models that work on the items (files, pages, areas) selected in the active job.
    /// </summary>
    public abstract class LantavoJobSelectedItemsHolderViewModelBase : LantavoControlViewModel
    {
        /// <summary>
        /// Initializes the view model with the program's providers.
        /// </summary>
        protected LantavoJobSelectedItemsHolderViewModelBase(ILantavoProviders providers)
        {
            this.Providers = providers;
            this.SelectedItemsHolder = LantavoSelectedItemsHolder.Current;
            this.SelectedItemsHolder.SelectedItemsChanged += (sender, e) => this.SelectedItemsHolder.UpdateUnitaryValues(this.Providers);
        }

        /// <summary>
        /// Gets the program's providers.
        /// </summary>
        public ILantavoProviders Providers { get; private set; }

        /// <summary>
        /// Gets the holder of the selected job items, shared by all view models.
        /// </summary>
        public LantavoSelectedItemsHolder SelectedItemsHolder { get; private set; }
    

        /// <summary>
        /// Gets the job area of the selection: the selected area, or the first area of the selected page or of the
        /// selected file's first page; null when nothing (or, if asked, more than one item) is selected.
        /// </summary>
        protected LantavoJobArea GetCurrentJobAreaFromSelection(bool requireSingleSelection = true)
        {
            if (requireSingleSelection && this.SelectedItemsHolder.SelectedItems.Count != 1)
            {
                return null;
            }

            var selectedItem = this.SelectedItemsHolder.SelectedItems.FirstOrDefault();
            var jobPage = selectedItem as LantavoJobPage ?? (selectedItem as LantavoJobFile)?.JobPages.FirstOrDefault();
            return selectedItem as LantavoJobArea ?? jobPage?.JobAreas.FirstOrDefault();
        }

        /// <summary>
        /// Gets the job item the first selected file, page or area belongs to, or null.
        /// </summary>
        protected LantavoJobItem GetCurrentJobItemFromSelection()
        {
            var selectedItem = this.SelectedItemsHolder.SelectedItems.FirstOrDefault();
            var jobArea = selectedItem as LantavoJobArea;
            var jobPage = jobArea != null ? jobArea.JobPage : selectedItem as LantavoJobPage;
            var jobFile = jobPage != null ? jobPage.JobFile : selectedItem as LantavoJobFile;
            return jobFile?.JobItem;
        }
    }
}
