/*
 * Tracks the scan setting of the single selected job page and passes on changes to it. The
 * constructor subscribes to the selection holder, and each selection change recomputes
 * ScanSetting. The ScanSetting setter runs the Unregister and Register hooks for derived classes,
 * moves its own PropertyChanged handler from the old setting to the new one, and then raises
 * PropertyChanged and ScanSettingChanged. Later property changes on the held setting are forwarded
 * through ScanSettingChanged with the changed property's name.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using De.Lantavo.Client.XamlTools.ViewModels;
using De.DorraRo;
using De.DorraRo.Model;

namespace De.Lantavo.Client.RichClient.ViewModels
{
   public abstract class LantavoJobScanSettingHolderViewModelBase : LantavoJobSelectedItemsHolderViewModelBase
   {
      #region Properties

      public const string ScanSettingPropertyName = nameof(ScanSetting);
      private LantavoScanSetting _scanSetting;
      public LantavoScanSetting ScanSetting
      {
         get
         {
            return _scanSetting;
         }

         set
         {
            // Assigning the value already held does nothing, so handlers are not subscribed twice
            // and no events are raised.
            if (_scanSetting != value)
            {
               // Both hooks run before the field is assigned, so an override that reads
               // ScanSetting still sees the old setting. Either argument can be null when there
               // was no setting before or there is none after.
               UnregisterScanSetting(_scanSetting);
               RegisterScanSetting(value);
               if (_scanSetting != null)
               {
                  _scanSetting.PropertyChanged -= ScanSetting_PropertyChanged;
               }

               _scanSetting = value;
               if (_scanSetting != null)
               {
                  _scanSetting.PropertyChanged += ScanSetting_PropertyChanged;
               }
               RaisePropertyChanged(ScanSettingPropertyName);

               // Raised with a null property name, which tells listeners that the whole setting
               // was replaced rather than one of its properties.
               OnScanSettingChanged();
            }
         }
      }

      private bool _isTemplate;

      /// <summary>
      /// Whether the scan setting is the one of a template (edited in the template editor) rather than of a job.
      /// </summary>
      public bool IsTemplate
      {
         get
         {
            return _isTemplate;
         }

         set
         {
            if (_isTemplate != value)
            {
               _isTemplate = value;
               RaisePropertyChanged(nameof(IsTemplate));
            }
         }
      }
      #endregion

      #region Events

      public event EventHandler<PropertyChangedEventArgs> ScanSettingChanged;

      #endregion

      #region Constructors

      protected LantavoJobScanSettingHolderViewModelBase(ILantavoProviders providers)
         : base(providers)
      {
         SelectedItemsHolder.SelectedItemsChanged += SelectedItemsHolder_SelectedItemsChanged;
      }

      #endregion

      #region Methods

      private void OnScanSettingChanged(string propertyName = null)
      {
         // The property name is null when the setting itself was swapped, and otherwise it is the
         // name of the property that changed on the held setting.
         LantavoNewToolsPortable.Raise(ScanSettingChanged, this, new PropertyChangedEventArgs(propertyName));
      }

      /// <summary>
      /// The base hook does nothing. Derived classes use it to attach their own handlers to the
      /// incoming setting.
      /// </summary>
      protected virtual void RegisterScanSetting(LantavoScanSetting newScanSetting)
      {
      }

      protected virtual void UnregisterScanSetting(LantavoScanSetting oldScanSetting)
      {
      }

      private void SelectedItemsHolder_SelectedItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
      {
         try
         {
            // Only exactly one selected item that is a LantavoJobPage yields a scan setting;
            // none, several, or another item type sets ScanSetting to null.
            var activeSelectedItem = SelectedItemsHolder.SelectedItems.Count == 1 ? SelectedItemsHolder.SelectedItems.Single() as LantavoJobPage : null;
            // A selected page without a JobFile also gives a null ScanSetting.
            ScanSetting = activeSelectedItem?.JobFile?.ScanSetting;
         }
         catch (Exception ex)
         {
            // The exception is traced and not rethrown, so a failure here does not propagate into
            // the code that changed the selection.
            LantavoTracer.TraceException(ex);
         }
      }

      private void ScanSetting_PropertyChanged(object sender, PropertyChangedEventArgs e)
      {
         try
         {
            OnScanSettingChanged(e.PropertyName);
         }
         catch (Exception ex)
         {
            LantavoTracer.TraceException(ex);
         }
      }
      #endregion
   }
}
