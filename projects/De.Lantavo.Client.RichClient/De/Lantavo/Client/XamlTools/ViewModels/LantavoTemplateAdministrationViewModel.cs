/*
 * Lists the job templates the current user may manage and lets them rename one template or delete
 * several. The PresetAdmin feature shows all templates, TemplateSetup shows only those whose
 * UserSid matches the current user, and with neither feature nothing is shown. The list is rebuilt
 * whenever the template collection, the authentication or the active features change. The view
 * sets the selection through the untyped BindableSelectedItems, which is filtered into
 * SelectedItems. Exactly one selected item fills PresetName and enables editing, and both commands
 * re-query CanExecute on selection and name changes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using De.Lantavo.Client.Common;
using De.Lantavo.Client.Common.Controllers;
using De.DorraRo;
using De.DorraRo.Model;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
#pragma warning disable 1591

namespace De.Lantavo.Client.XamlTools.ViewModels
{
    [LantavoFeaturePart("PresetAdmin", "TemplateSetup")]
    public class LantavoTemplateAdministrationViewModel : LantavoControlViewModel
    {
        /// <summary>
        /// These names are used both to raise change notifications and to recognise them in
        /// Own_PropertyChanged, so the two must stay identical.
        /// </summary>
        public static readonly string PresetNamePropertyName = "PresetName";
        public static readonly string IsEditorItemEditablePropertyName = "IsEditorItemEditable";
        public static readonly string SelectedItemsPropertyName = "SelectedItems";
        public static readonly string BindableSelectedItemsPropertyName = "BindableSelectedItems";
        
        private ILantavoJobItemsController _jobItemsController;
        private ILantavoFeatureManager _featureManager;
        private ILantavoAuthenticationProvider _authenticationProvider;

        private LantavoJobTemplateSubset _selectedItem;
        private string _presetName;
        private bool _isEditorItemEditable;

        #region ViewModel Properties

        /// <summary>
        /// Gets the <see cref="LantavoJobTemplateSubset"/> objects for selection. 
        /// </summary>
        public LantavoObservableCollection<LantavoJobTemplateSubset> SelectableItems => _selectableItems;

        /// <summary>
        /// Gets or sets the currently selected preset name.
        /// </summary>
        public string PresetName
        {
            get => _presetName;
            set
            {
                if (_presetName != value)
                {
                    _presetName = value;
                    RaisePropertyChanged(PresetNamePropertyName);
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether the selected item of the <see cref="SelectableItems"/> collection can be edited or not.
        /// </summary>
        public bool IsEditorItemEditable
        {
            get => _isEditorItemEditable;

            // Set only from HandleSelectedItemsChanged: true exactly when a single template is
            // selected.
            private set
            {
                if (_isEditorItemEditable != value)
                {
                    _isEditorItemEditable = value;
                    RaisePropertyChanged(IsEditorItemEditablePropertyName);
                }
            }
        }

        /// <summary>
        /// Readonly, so SelectableItems always returns this one instance, which
        /// UpdateTemplateSubsetList updates in place.
        /// </summary>
        private readonly LantavoObservableCollection<LantavoJobTemplateSubset> _selectableItems;

        private IEnumerable<LantavoJobTemplateSubset> _selectedItems;

        /// <summary>
        /// An array copy of SelectedItems, handed back to the view as it is.
        /// </summary>
        private IEnumerable _bindableSelectedItems;

        public IEnumerable<LantavoJobTemplateSubset> SelectedItems
        {
            get => _selectedItems;
            set
            {
                // Compares by reference, so assigning a new list with the same items still counts
                // as a change; UpdateTemplateSubsetList always assigns a new list, so the
                // selection handling runs again after every refresh.
                if (!ReferenceEquals(_selectedItems, value))
                {
                    _selectedItems = value;
                    _bindableSelectedItems = _selectedItems?.ToArray();
                    HandleSelectedItemsChanged();
                    RaisePropertyChanged(SelectedItemsPropertyName);
                    RaisePropertyChanged(BindableSelectedItemsPropertyName);
                }
            }
        }

        public IEnumerable BindableSelectedItems
        {
            get => _bindableSelectedItems;
            set
            {
                // When the view writes back the same array the getter returned, nothing happens.
                if (_bindableSelectedItems != value)
                {
                    // Example: three items of which two are templates log "Only 2 out of 3" and
                    // select the two. A null value gives a null converted array and clears
                    // SelectedItems.
                    var all = value?.Cast<object>().ToArray();
                    var converted = all?.OfType<LantavoJobTemplateSubset>().ToArray();
                    if (all != null && converted.Length != all.Length)
                        LantavoTracer.TraceWarning("Only {0} out of {1} items are selectable.", converted.Length, all.Length);
                    SelectedItems = converted;
                }
            }
        }

        private RelayCommand _eraseSelectedItemsCommand;

        private RelayCommand _saveEditorItemCommand;

        public RelayCommand EraseSelectedItemsCommand
        {
            get
            {
                // Created on first access; exceptions from erasing are traced rather than passed
                // on to the view.
                return _eraseSelectedItemsCommand ?? (_eraseSelectedItemsCommand =
                    new RelayCommand(() => { try { EraseSelectedItems(); } catch (Exception ex) { LantavoTracer.TraceException(ex); } }, CanEraseSelectedItems));
            }
        }

        public RelayCommand SaveEditorItemCommand
        {
            get
            {
                return _saveEditorItemCommand ?? (_saveEditorItemCommand =
                       new RelayCommand(() => { try { SaveEditorItem(); } catch (Exception ex) { LantavoTracer.TraceException(ex); } }, CanSaveEditorItem));
            }
        }
        
        #endregion // ViewModel Properties

        /// <summary>
        /// Construct an instance of the <see cref="LantavoTemplateAdministrationViewModel"/> class.
        /// </summary>
        public LantavoTemplateAdministrationViewModel(ILantavoJobItemsController jobItemsController,
                                                  ILantavoFeatureManager featureManager,
                                                  ILantavoAuthenticationProvider authenticationProvider)
        {
            if (jobItemsController == null)
                throw new ArgumentNullException("jobItemsController");
            if (featureManager == null)
                throw new ArgumentNullException("featureManager");
            if (authenticationProvider == null)
                throw new ArgumentNullException("authenticationProvider");

            _featureManager = featureManager;
            _jobItemsController = jobItemsController;
            _authenticationProvider = authenticationProvider;

            _selectableItems = new LantavoObservableCollection<LantavoJobTemplateSubset>();

            // All three subscriptions and the one to the view model's own PropertyChanged are
            // removed in Cleanup.
            _jobItemsController.JobTemplateSubsets.CollectionChanged += JobTemplateSubsets_CollectionChanged;
            _featureManager.FeaturesChanged += FeatureManager_FeaturesChanged;
            _authenticationProvider.PropertyChanged += AuthenticationProvider_PropertyChanged;

            PropertyChanged += Own_PropertyChanged;

            // Fills the list once at construction; afterwards only the event handlers refresh it.
            UpdateTemplateSubsetList();
        }

        #region Support Methods

        private void DeleteTemplate(LantavoJobTemplateSubset template)
        {
            if (template != null)
                _jobItemsController.DeleteTemplate(template.Id);
        }

        private void RenameTemplate(LantavoJobTemplateSubset template, string newName)
        {
            // A blank name is ignored, and any other name is trimmed before the rename.
            if (template != null && !string.IsNullOrWhiteSpace(newName))
                _jobItemsController.RenameTemplate(template.Id, newName.Trim());
        }

        private void UpdateTemplateSubsetList()
        {
            // Without an authenticated user the filter compares against "-1", so TemplateSetup
            // then shows only templates whose UserSid is "-1".
            var currentUserSid = _authenticationProvider.Authentication?.User?.Sid ?? "-1";
            // PresetAdmin takes precedence over TemplateSetup. That branch passes the controller's
            // live collection, while the others pass a copied list.
            IEnumerable<LantavoJobTemplateSubset> shownTemplates = _featureManager.FeatureActive("PresetAdmin")
                ? _jobItemsController.JobTemplateSubsets
                : _featureManager.FeatureActive("TemplateSetup")
                    ? _jobItemsController.JobTemplateSubsets.Where(x => x.UserSid == currentUserSid).ToList()
                    : new List<LantavoJobTemplateSubset>();

            // Entries are matched by IdComparer when the shown collection is brought in line with
            // the new list.
            _selectableItems.UpdateCollectionFrom(shownTemplates, LantavoJobTemplateSubset.IdComparer);

            // Eliminate entries from selection, that are no longer selectable.
            if (SelectedItems != null)
                SelectedItems = SelectedItems.Where(x => _selectableItems.Any(y => y.Id == x.Id)).ToList();
        }

        /// <summary>
        /// Single() throws InvalidOperationException for an empty or multi-item selection, and the
        /// exception is swallowed. For example, two selected templates clear the editor and set
        /// PresetName to empty, while erasing stays enabled.
        /// </summary>
        private void HandleSelectedItemsChanged()
        {
            LantavoJobTemplateSubset newItem = null;
            if (SelectedItems != null)
            {
                try
                {
                    newItem = SelectedItems.Single();
                }
                catch (InvalidOperationException)
                {
                }
            }
            _selectedItem = newItem;

            IsEditorItemEditable = _selectedItem != null;
            if (_selectedItem != null)
            {
                PresetName = _selectedItem.DisplayName;
            }
            else
            {
                PresetName = string.Empty;
            }

            // The SelectedItems setter calls this before raising its notification, so the commands
            // are refreshed here and again in Own_PropertyChanged.
            SaveEditorItemCommand.RaiseCanExecuteChanged();
            EraseSelectedItemsCommand.RaiseCanExecuteChanged();
        }

        private void SaveEditorItem()
        {
            if (_selectedItem != null)
                RenameTemplate(_selectedItem, PresetName.Trim());
        }

        private bool CanEraseSelectedItems()
        {
            return SelectedItems != null && SelectedItems.Any();
        }

        private bool CanSaveEditorItem()
        {
            // Saving is disabled when the trimmed name equals any shown display name, including
            // the selected template's own name. For example, "Alpha " on a template named "Alpha"
            // cannot be saved.
            return IsEditorItemEditable && !string.IsNullOrWhiteSpace(PresetName) &&
                   !SelectableItems.Any(x => x.DisplayName == PresetName.Trim());
        }

        private void EraseSelectedItems()
        {
            foreach (var selectedItem in SelectedItems.ToList()) //ToList: Erase might change selection ==> Avoid iterator invalidation resulting in a System.InvalidOperationException: 'Collection was modified after the enumerator was instantiated.'
                DeleteTemplate(selectedItem);
        }

        #endregion // Support Methods

        #region Utility Members

        /// <summary>
        /// Keeps the commands' CanExecute in step with name and selection changes made from any
        /// source.
        /// </summary>
        private void Own_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                if (e.PropertyName == PresetNamePropertyName)
                {
                    SaveEditorItemCommand.RaiseCanExecuteChanged();
                }
                else if (e.PropertyName == SelectedItemsPropertyName)
                {
                    EraseSelectedItemsCommand.RaiseCanExecuteChanged();
                    SaveEditorItemCommand.RaiseCanExecuteChanged();
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        private void JobTemplateSubsets_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            try
            {
                // Runs directly on the thread that raised the collection change, unlike the
                // feature handler, which goes through the dispatcher.
                UpdateTemplateSubsetList();
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        private void AuthenticationProvider_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                UpdateTemplateSubsetList();
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// The refresh is run through the dispatcher at normal priority. Because the method is
        /// async void, only the try/catch here keeps exceptions from the awaited call from
        /// escaping.
        /// </summary>
        private async void FeatureManager_FeaturesChanged(object sender, EventArgs e)
        {
            try
            {
                await LantavoDispatcherHelper.RunNormalPriorityAsync(UpdateTemplateSubsetList);
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        public override void Cleanup()
        {
            // Detaches the handlers added in the constructor; otherwise the controller, feature
            // manager and authentication provider would keep referencing and updating this view
            // model.
            _jobItemsController.JobTemplateSubsets.CollectionChanged -= JobTemplateSubsets_CollectionChanged;
            _featureManager.FeaturesChanged -= FeatureManager_FeaturesChanged;
            _authenticationProvider.PropertyChanged -= AuthenticationProvider_PropertyChanged;

            PropertyChanged -= Own_PropertyChanged;

            base.Cleanup();
        }

        #endregion // Utility Members
    }
}
