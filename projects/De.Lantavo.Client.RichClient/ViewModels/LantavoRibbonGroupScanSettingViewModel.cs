/*
 * Provides the lower and upper bounds for margin values, following the current measurement system:
 * ±101.6 when it is imperial and ±100 otherwise. The constructor sets the backing fields directly,
 * so no change notification is raised. It also subscribes to the static
 * LantavoConversion.StaticPropertyChanged event, and later system switches update the bounds
 * through the setters, which do raise PropertyChanged. Cleanup removes that static subscription.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using De.DorraRo;
using De.DorraRo.Localization;
using De.DorraRo.Model;
using Ninject;

namespace De.Lantavo.Client.RichClient.ViewModels
{
   public class LantavoRibbonGroupScanSettingViewModel : LantavoJobScanSettingHolderViewModelBase
   {
      #region Properties

      public static readonly string MinimumMarginValuePropertyName = "MinimumMarginValue";
      private double _minimumMarginValue;
      public double MinimumMarginValue
      {
         get
         {
            return _minimumMarginValue;
         }
         set
         {
            // This is an exact double comparison, so assigning the current value raises no
            // notification.
            if (_minimumMarginValue == value)
            {
               return;
            }

            _minimumMarginValue = value;
            RaisePropertyChanged(MinimumMarginValuePropertyName);
         }
      }

      public static readonly string MaximumMarginValuePropertyName = "MaximumMarginValue";
      private double _maximumMarginValue;
      public double MaximumMarginValue
      {
         get
         {
            return _maximumMarginValue;
         }
         set
         {
            if (_maximumMarginValue == value)
            {
               return;
            }

            _maximumMarginValue = value;
            RaisePropertyChanged(MaximumMarginValuePropertyName);
         }
      }
      #endregion

      #region Constructors

      public LantavoRibbonGroupScanSettingViewModel(ILantavoProviders providers)
         : base(providers)
      {
         // Subscribed to a static event, so Cleanup must unsubscribe or this instance stays
         // reachable through LantavoConversion.
         LantavoConversion.StaticPropertyChanged += Conversion_StaticPropertyChanged;
         // The fields are written directly because nothing can be bound to the object while it is
         // still being constructed.
         if (LantavoConversion.CurrentSystem.IsImperial)
         {
            _maximumMarginValue = 101.6;
            // The range is symmetric: a maximum of 101.6 gives a minimum of -101.6.
            _minimumMarginValue = _maximumMarginValue * -1;
         }
         else
         {
            _maximumMarginValue = 100d;
            _minimumMarginValue = -100d;
         }
      }

      private void Conversion_StaticPropertyChanged(object sender, PropertyChangedEventArgs e)
      {
         try
         {
            // Only a change of CurrentSystem moves the bounds. Every other static property change
            // is ignored.
            if (e.PropertyName == nameof(LantavoConversion.CurrentSystem))
            {
               if (LantavoConversion.CurrentSystem.IsImperial)
               {
                    MaximumMarginValue = 101.6;
                    // The maximum is set first, so this line reads the new maximum, and the
                    // minimum becomes -101.6.
                    MinimumMarginValue = MaximumMarginValue * -1;
               }
               else
               {
                  MaximumMarginValue = 100d;
                  MinimumMarginValue = -100d;
               }
            }
         }
         catch (Exception ex)
         {
            LantavoTracer.TraceException(ex);
         }
      }

      #endregion

      #region Destuctors

      public override void Cleanup()
      {
         // The handler is detached before the base cleanup, so a system switch cannot update an
         // instance that is being torn down.
         LantavoConversion.StaticPropertyChanged -= Conversion_StaticPropertyChanged;
         base.Cleanup();
      }

      #endregion
   }
}
