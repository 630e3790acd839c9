using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Client.XamlTools;
using De.DorraRo;
using De.DorraRo.Model;
using De.Lantavo.Printer;
using Ninject;
using System;
using System.Collections.Specialized;
using System.ComponentModel;

namespace De.Lantavo.Client.RichClient.ViewModels
  {
  /// <summary>
  /// Scan Settings
  /// </summary>
  public class LantavoRibbonGroupManipulateScanViewModel : LantavoJobScanSettingHolderViewModelBase
    {
    public const string ColorModeColorAllowedPropertyName = "ColorModeColorAllowed";
    public bool ColorModeColorAllowed
      {
      get { return _colorModeColorAllowed; }
      private set
        {
        if (_colorModeColorAllowed != value)
          {
          _colorModeColorAllowed = value;
          base.RaisePropertyChanged(ColorModeColorAllowedPropertyName);
          }
        }
      }

    private bool _colorModeColorAllowed = true;
    private readonly ILantavoFeatureManager _featureManager;
    private readonly ILantavoTargetController _targetController;

    [Inject]
    public LantavoRibbonGroupManipulateScanViewModel(ILantavoFeatureManager featureManager, ILantavoTargetController targetController, ILantavoProviders providers)
      : base(providers)
      {
      if (featureManager == null)
        {
        throw new ArgumentNullException("featureManager");
        }

      if (targetController == null)
        {
        throw new ArgumentNullException("targetController");
        }

      _featureManager = featureManager;
      _featureManager.FeaturesChanged += FeatureManager_FeaturesChanged;

      _targetController = targetController;
      _targetController.PropertyChanged += TargetController_PropertyChanged;

      SelectedItemsHolder.SelectedItemsChanged += SelectedItemsHolder_SelectedItemsChanged;
      }

    private void FeatureManager_FeaturesChanged(object sender, EventArgs e)
      {
      try
        {
        LantavoDispatcherHelper.RunNormalPriorityAsync(() => { UpdateColorModeColorAllowed(); }).WaitNot("UpdateColorModeColorAllowed");
        }
      catch (Exception xc)
        {
        LantavoTracer.TraceException(xc);
        }
      }

    /// <summary>
    /// List or selecting item has changed
    /// </summary>
    private void SelectedItemsHolder_SelectedItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
      {
      try
        {
        UpdateColorModeColorAllowed();
        }
      catch (Exception xc)
        {
        LantavoTracer.TraceException(xc);
        }
      }
    private void TargetController_PropertyChanged(object sender, PropertyChangedEventArgs e)
      {
      try
        {
        if (e.PropertyName == nameof(_targetController.HostPrinter))
          {
          UpdateColorModeColorAllowed();
          }
        }
      catch (Exception xc)
        {
        LantavoTracer.TraceException(xc);
        }
      }

    /// <summary>
    /// Should only be called by main thread
    /// </summary>
    private void UpdateColorModeColorAllowed()
      {
      LantavoJobItem currentJob = GetCurrentJobItemFromSelection();
      LantavoJobTypes currentJobType = LantavoJobTypes.None;
      bool colorAllowed = false;

      LantavoInstalledPrinter hostPrinter = _targetController.HostPrinter;

      if (currentJob != null)
        {
        currentJobType = currentJob.JobType;
        }

      if (currentJobType.HasFlag(LantavoJobTypes.Scan) && _featureManager.FeatureActive("ColorScan"))
        {
        colorAllowed = true;
        }

      if (currentJobType.HasFlag(LantavoJobTypes.Copy))
        {
        if (_featureManager.FeatureActive("ColorCopy") && hostPrinter != null)
          {
          colorAllowed = hostPrinter.PrinterDescription.SupportsColor;
          }
        }

      if (currentJobType.HasFlag(LantavoJobTypes.Print) && _featureManager.FeatureActive("ColorPrint"))
        {
        if (hostPrinter != null)
          {
          colorAllowed = hostPrinter.PrinterDescription.SupportsColor;
          }
        }

      LantavoTracer.TraceDebug("ColorAllowed: {0} - Hostprinter color {1}, JobType {2}", colorAllowed, hostPrinter?.PrinterDescription.SupportsColor, currentJobType);
      ColorModeColorAllowed = colorAllowed;
      }

    public override void Cleanup()
      {
      _featureManager.FeaturesChanged -= FeatureManager_FeaturesChanged;
      _targetController.PropertyChanged -= TargetController_PropertyChanged;
      SelectedItemsHolder.SelectedItemsChanged -= SelectedItemsHolder_SelectedItemsChanged;
      base.Cleanup();
      }
    }
  }
