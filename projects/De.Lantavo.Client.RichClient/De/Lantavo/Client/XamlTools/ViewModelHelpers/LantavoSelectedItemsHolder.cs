using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using De.DorraRo;
using De.DorraRo.Model;
using GalaSoft.MvvmLight;

namespace De.Lantavo.Client.XamlTools.ViewModelHelpers
{
    /// <summary>
    /// The job items (files, pages, areas) the user has selected, shared by all view models, and the settings they
    /// have in common ("unitary": the value all selected areas share, else the default).
    /// </summary>
    public class LantavoSelectedItemsHolder : ObservableObject
    {
        private static readonly LantavoSelectedItemsHolder CurrentInstance = new LantavoSelectedItemsHolder();

        /// <summary>
        /// Initializes the holder with an empty selection.
        /// </summary>
        public LantavoSelectedItemsHolder()
        {
            this.SelectedItems = new LantavoObservableCollection<ILantavoJobCreationListItem>();
            this.UnitaryScalingSetting = new LantavoUnitaryScalingSetting();
            this.UnitaryPrintQualitySetting = new LantavoUnitaryPrintQualitySetting();
            this.UnitaryPlacementSetting = new LantavoUnitaryPlacementSetting();
            this.SelectedItems.CollectionChanged += this.SelectedItems_CollectionChanged;
        }

        /// <summary>
        /// Raised when the selection has changed.
        /// </summary>
        public event NotifyCollectionChangedEventHandler SelectedItemsChanged;

        /// <summary>
        /// Gets the holder shared by the view models.
        /// </summary>
        public static LantavoSelectedItemsHolder Current
        {
            get { return CurrentInstance; }
        }

        /// <summary>
        /// Gets the selected items.
        /// </summary>
        public LantavoObservableCollection<ILantavoJobCreationListItem> SelectedItems { get; private set; }

        /// <summary>
        /// Gets the selected pages: the pages selected and the pages of the selected files.
        /// </summary>
        public IEnumerable<LantavoJobPage> Children
        {
            get
            {
                return this.SelectedItems.SelectMany(x => x is LantavoJobFile ? ((LantavoJobFile)x).JobPages : x is LantavoJobPage ? new[] { (LantavoJobPage)x } : Enumerable.Empty<LantavoJobPage>()).Distinct();
            }
        }

        /// <summary>
        /// Gets the number of selected pages.
        /// </summary>
        public int ChildrenCount
        {
            get { return this.Children.Count(); }
        }

        /// <summary>
        /// Gets whether a page is selected.
        /// </summary>
        public bool HasChildren
        {
            get { return this.Children.Any(); }
        }

        /// <summary>
        /// Gets the areas of the selected pages.
        /// </summary>
        public IEnumerable<LantavoJobArea> SelectedAreas
        {
            get { return this.Children.SelectMany(x => x.JobAreas).Concat(this.SelectedItems.OfType<LantavoJobArea>()).Distinct(); }
        }

        /// <summary>
        /// Gets the target all selected areas print on, or null.
        /// </summary>
        public ILantavoTarget UnitaryTarget { get; private set; }

        /// <summary>
        /// Gets the user rotation all selected areas share, or none.
        /// </summary>
        public LantavoRotation UnitaryUserRotation
        {
            get { return this.Unitary(x => x.UserRotation, default(LantavoRotation)); }
        }

        /// <summary>
        /// Gets the feeder all selected areas request, or none.
        /// </summary>
        public LantavoFeederType UnitaryFeederType
        {
            get { return this.Unitary(x => x.RequestedFeederType, default(LantavoFeederType)); }
        }

        /// <summary>
        /// Gets the media size all selected areas request, or -1.
        /// </summary>
        public int UnitaryFeederMediaSizeId
        {
            get { return this.Unitary(x => x.RequestedFeederMediaSizeId, -1); }
        }

        /// <summary>
        /// Gets the stamp preset all selected areas use, or null.
        /// </summary>
        public LantavoStampPreset UnitaryStamp { get; private set; }

        /// <summary>
        /// Gets the scaling setting of the selected areas.
        /// </summary>
        public LantavoUnitaryScalingSetting UnitaryScalingSetting { get; private set; }

        /// <summary>
        /// Gets the print quality setting of the selected areas.
        /// </summary>
        public LantavoUnitaryPrintQualitySetting UnitaryPrintQualitySetting { get; private set; }

        /// <summary>
        /// Gets the placement setting of the selected areas.
        /// </summary>
        public LantavoUnitaryPlacementSetting UnitaryPlacementSetting { get; private set; }

        /// <summary>
        /// Resolves the target and stamp of the selection through the program's providers.
        /// </summary>
        public void UpdateUnitaryValues(ILantavoProviders providers)
        {
            var targetId = this.Unitary(x => x.TargetId, 0L);
            this.UnitaryTarget = providers?.TargetProvider != null && targetId != 0 ? providers.TargetProvider.GetTargetById(targetId) : null;
            var stampId = this.Unitary(x => x.StampId, 0L);
            this.UnitaryStamp = providers?.StampPresetProvider != null && stampId != 0 ? providers.StampPresetProvider.FindActiveListEntryById((int)stampId) : null;
        }

        private TValue Unitary<TValue>(Func<LantavoJobArea, TValue> selector, TValue nonUnitary)
        {
            var values = this.SelectedAreas.Select(selector).Distinct().Take(2).ToList();
            return values.Count == 1 ? values[0] : nonUnitary;
        }

        private void SelectedItems_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            this.UnitaryScalingSetting.SetSettings(this.SelectedAreas.Select(x => x.ScalingSetting).Where(x => x != null));
            this.UnitaryPrintQualitySetting.SetSettings(this.SelectedAreas.Select(x => x.PrintQualitySetting));
            this.UnitaryPlacementSetting.SetSettings(this.SelectedAreas.Select(x => x.PlacementSetting));
            this.SelectedItemsChanged?.Invoke(this, e);
            this.RaisePropertyChanged(nameof(this.HasChildren));
            this.RaisePropertyChanged(nameof(this.ChildrenCount));
        }
    }
}
