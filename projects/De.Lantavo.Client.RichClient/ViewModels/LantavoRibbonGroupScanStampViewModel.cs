/*
 * Keeps a checkable list of stamp presets in sync, in both directions, with the Stamp of the
 * current scan setting. StampPresetsWrapper mirrors the provider's active entries and wraps each
 * one in a checkable preset whose IsChecked changes this class observes. Checking a preset, or
 * selecting one in the wrapper, writes its value into ScanSetting.Stamp. When Stamp changes or
 * ScanSetting is replaced, UpdateSelectedStamp recomputes every check mark and the selected item
 * from Stamp. The _isAdjustingIsChecked flag is set during that recompute so that the unchecks and
 * the null selection it causes are neither written back nor reverted.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Client.XamlTools;
using De.Lantavo.Client.XamlTools.ViewHelpers;
using De.Lantavo.Client.XamlTools.ViewModels;
using De.DorraRo;
using De.DorraRo.Model;
using Ninject;

namespace De.Lantavo.Client.RichClient.ViewModels
{
   public class LantavoRibbonGroupScanStampViewModel : LantavoJobScanSettingHolderViewModelBase
   {
      #region Fields

      private readonly ILantavoStampPresetProvider _stampPresetProvider;

      /// <summary>
      /// This flag is true only while UpdateSelectedStamp runs. The handlers read it to tell
      /// changes made by that method apart from changes that come from outside.
      /// </summary>
      private bool _isAdjustingIsChecked;

      #endregion

      #region Properties


      public LantavoSynchronizedCollectionHolder<LantavoStampPreset, LantavoCheckablePreset<LantavoStampPreset>> StampPresetsWrapper { get; }


      #endregion

      /// <summary>
      /// Used for thread safe method calls of <see cref="LantavoRibbonGroupScanStampViewModel"/>. This object is used as lock object.
      /// </summary>
      private readonly object _lockAdjustingIsChecked = new object();

      #region Constructors

      [Inject]
      public LantavoRibbonGroupScanStampViewModel(ILantavoProviders providers)
         : base(providers)
      {
         if (providers == null)
         {
            throw new ArgumentNullException(nameof(providers));
         }

         if (providers.StampPresetProvider == null)
         {
            throw new ArgumentException(nameof(providers.StampPresetProvider));
         }

         _stampPresetProvider = providers.StampPresetProvider;

         // The holder receives the wrapping, unwrapping and handler-detaching methods defined in
         // the conversion region below.
         StampPresetsWrapper = new LantavoSynchronizedCollectionHolder<LantavoStampPreset, LantavoCheckablePreset<LantavoStampPreset>>(
            ConvertFromStampPreset, ConvertToStampPreset, CleanStampPreset)
         {
            SourceItems = providers.StampPresetProvider.ActiveListEntries
         };
         StampPresetsWrapper.PropertyChanged += StampPresetsWrapper_PropertyChanged;
        
         _isAdjustingIsChecked = false;
         // This handler detects when ScanSetting is replaced. The base class raises
         // PropertyChanged only after it has assigned the field, so UpdateSelectedStamp already
         // sees the new setting.
         PropertyChanged += Own_PropertyChanged;
      }

      private void StampPresetsWrapper_PropertyChanged(object sender, PropertyChangedEventArgs e)
      {
         try
         {
            // With no scan setting, changes to the selection are not stored anywhere.
            if (ScanSetting != null && e.PropertyName == nameof(StampPresetsWrapper.SelectedItem))
            {
               if (StampPresetsWrapper.SelectedItem != null)
               {
                  ScanSetting.Stamp = StampPresetsWrapper.SelectedItem.Value;
               }
               else if (!_isAdjustingIsChecked)
               {
                  // A null selection clears the Stamp only when it does not come from
                  // UpdateSelectedStamp. There, a null selection only means that no preset matched
                  // the Stamp, and clearing the Stamp would erase a value that simply has no
                  // preset.
                  ScanSetting.Stamp = null;
               }
            }
         }
         catch (Exception ex)
         {
            LantavoTracer.TraceException(ex);
         }
      }

      private void CheckableStampPreset_PropertyChanged(object sender, PropertyChangedEventArgs e)
      {
         try
         {
            if (e.PropertyName == nameof(LantavoCheckablePreset<LantavoStampPreset>.IsChecked))
            {
               LantavoCheckablePreset<LantavoStampPreset> stampPreset = sender as LantavoCheckablePreset<LantavoStampPreset>;

               if (stampPreset != null)
               {
                  if (stampPreset.IsChecked)
                  {
                     if (ScanSetting != null)
                     {
                        ScanSetting.Stamp = stampPreset.Value;
                     }
                  }
                  else
                  {
                     // UpdateSelectedStamp holds this lock while it adjusts check marks, and those
                     // changes can reach this handler on the same thread. Monitor locks are
                     // reentrant, so that path does not deadlock and it reads the flag as true.
                     lock (_lockAdjustingIsChecked)
                     {
                        if (!_isAdjustingIsChecked)
                        {
                           // A user cannot uncheck the current stamp: the uncheck is reverted
                           // immediately. Only unchecks made during UpdateSelectedStamp stay in
                           // place.
                           stampPreset.IsChecked = true;
                        }                        
                     }
                  }
               }
               else
               {
                  LantavoTracer.TraceThisCannotHappen("Unexpected sender: {0}.", LantavoNewToolsPortable.GetTypeRepresentation(sender));
               }
            }
         }
         catch (Exception ex)
         {
            LantavoTracer.TraceException(ex);
         }
      }

      private void ScanSetting_PropertyChanged(object sender, PropertyChangedEventArgs e)
      {
         try
         {
            // This also fires when this class itself writes Stamp, which re-derives the check
            // marks from the value that was just stored.
            if (e.PropertyName == nameof(ScanSetting.Stamp))
            {
               UpdateSelectedStamp();
            }
         }
         catch (Exception ex)
         {
            LantavoTracer.TraceException(ex);
         }
      }

      private void Own_PropertyChanged(object sender, PropertyChangedEventArgs e)
      {
         try
         {
            if (e.PropertyName == ScanSettingPropertyName)
            {
               UpdateSelectedStamp();
            }
         }
         catch (Exception ex)
         {
            LantavoTracer.TraceException(ex);
         }
      }

      protected override void RegisterScanSetting(LantavoScanSetting newScanSetting)
      {
         base.RegisterScanSetting(newScanSetting);
         if (newScanSetting != null)
         {
            // This handler is attached alongside the base class's own PropertyChanged handler. The
            // two react independently, and this one is detached again in UnregisterScanSetting.
            newScanSetting.PropertyChanged += ScanSetting_PropertyChanged;
         }
      }

      protected override void UnregisterScanSetting(LantavoScanSetting oldScanSetting)
      {
         base.UnregisterScanSetting(oldScanSetting);

         if (oldScanSetting != null)
         {
            oldScanSetting.PropertyChanged -= ScanSetting_PropertyChanged;
         }
      }
      #endregion

      #region Destructors

      public override void Cleanup()
      {
         // The wrapper is cleaned up first, and then the handlers are detached, so no preset or
         // selection change can reach this instance during base cleanup.
         StampPresetsWrapper.Cleanup();
         StampPresetsWrapper.PropertyChanged -= StampPresetsWrapper_PropertyChanged;
         PropertyChanged -= Own_PropertyChanged;

         base.Cleanup();
      }

      #endregion

      #region ConversionHelperMethods

      private LantavoCheckablePreset<LantavoStampPreset> ConvertFromStampPreset(LantavoStampPreset stampPreset)
      {
         // Each wrapper gets SelectedItemsHolder.UnitaryStamp and a subscription to its IsChecked
         // changes. CleanStampPreset must remove that subscription.
         var checkableStampPreset = new LantavoCheckablePreset<LantavoStampPreset>(stampPreset, SelectedItemsHolder.UnitaryStamp);
         checkableStampPreset.PropertyChanged += this.CheckableStampPreset_PropertyChanged;
         return checkableStampPreset;
      }

      private LantavoStampPreset ConvertToStampPreset(LantavoCheckablePreset<LantavoStampPreset> checkableStampPreset)
      {
         return checkableStampPreset.Value;
      }

      private void CleanStampPreset(LantavoStampPreset stampPreset, LantavoCheckablePreset<LantavoStampPreset> checkableStampPreset)
      {
         // Once detached, a removed preset can no longer write into ScanSetting.Stamp.
         checkableStampPreset.PropertyChanged -= CheckableStampPreset_PropertyChanged;
      }

      #endregion

      #region Methods

      private void UpdateSelectedStamp()
      {
         lock (_lockAdjustingIsChecked)
         {
            _isAdjustingIsChecked = true;
            bool stampFound = false;

            if (StampPresetsWrapper.Items != null)
            {
               foreach (var stampPreset in StampPresetsWrapper.Items)
               {
                  // When there is no scan setting, null is passed, so every preset is adjusted
                  // against a null stamp.
                  stampPreset.AdjustIsChecked(ScanSetting?.Stamp);

                  if (stampPreset.IsChecked)
                  {
                     // If several presets end up checked, the last one in Items becomes the
                     // SelectedItem.
                     StampPresetsWrapper.SelectedItem = stampPreset;
                     stampFound = true;
                  }
               }
            }

            if (!stampFound)
            {
               // If no preset matches, the selection is cleared. The flag keeps that null
               // selection from also clearing the Stamp.
               StampPresetsWrapper.SelectedItem = null;
            }

            _isAdjustingIsChecked = false;
         }
      }
      #endregion
   }
}
