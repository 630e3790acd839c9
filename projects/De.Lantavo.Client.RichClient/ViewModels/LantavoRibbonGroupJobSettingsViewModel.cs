namespace De.Lantavo.Client.RichClient.ViewModels
{
  using System;
  using System.ComponentModel;

  using De.Lantavo.Client.Common;
  using De.Lantavo.Client.Common.Controllers;
  using De.Lantavo.Client.XamlTools;
  using De.Lantavo.Client.XamlTools.ViewModels;
  using De.DorraRo;

  using GalaSoft.MvvmLight.Command;

  using Ninject;

  /// <summary>
  /// Job settings ribbon group; mirrors SetCollate into AllowConcurrentPrint.
  /// </summary>
  [LantavoFeaturePart("Activated")]
  public class LantavoRibbonGroupJobSettingsViewModel : LantavoRibbonGroupJobSettingsViewModelBase
  {
    /// <summary>
    /// Starts false and changes only through Own_PropertyChanged.
    /// </summary>
    private bool _allowConcurrentPrint;

    #region Ctor/Dtor

    /// <summary>
    /// Initializes a new instance of the <see cref="LantavoRibbonGroupJobSettingsViewModel" /> class.
    /// </summary>
    /// <param name="jobItemsController">
    /// The job Items Controller.
    /// </param>
    /// <param name="userAccountingController">
    /// The user Accounting Controller.
    /// </param>
    /// <param name="clientSettingController">
    /// The client Setting Controller.
    /// </param>
    [Inject]
    public LantavoRibbonGroupJobSettingsViewModel(
      ILantavoJobItemsController jobItemsController,
      ILantavoUserAccountingController userAccountingController,
      ILantavoClientSettingController<LantavoWpfClientSettingBase> clientSettingController)
      : base(jobItemsController, userAccountingController, clientSettingController)
    {
      this.PropertyChanged += Own_PropertyChanged;
    }

    #endregion

    #region Properties

    #region AllowConcurrentPrint

    /// <summary>
    /// The <see cref="AllowConcurrentPrint" /> property's name.
    /// </summary>
    public const string AllowConcurrentPrintPropertyName = "AllowConcurrentPrint";

    /// <summary>
    /// Gets the AllowConcurrentPrint property.
    /// Changes to that property's value raise the PropertyChanged event.
    /// </summary>
    public bool AllowConcurrentPrint
    {
      get
      {
        return this._allowConcurrentPrint;
      }

      // Private setter: the value is only ever derived from SetCollate, never set by the view.
      private set
      {
        if (this._allowConcurrentPrint != value)
        {
          this._allowConcurrentPrint = value;
          this.RaisePropertyChanged(AllowConcurrentPrintPropertyName);
        }
      }
    }

    #endregion

    #endregion

    private void Own_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      try
      {
        // With no current job item the SetCollate change is ignored, so AllowConcurrentPrint keeps
        // its previous value.
        if (this.CurrentJobItem != null)
        {
          if (e.PropertyName == "SetCollate")
          {
            // Concurrent printing is allowed exactly when collation is set.
            this.AllowConcurrentPrint = this.SetCollate;
          }
        }
      }
      catch (Exception ex)
      {
        LantavoTracer.TraceException(ex);
      }
    }

    /// <summary>
    /// Cleanup on exit
    /// </summary>
    public override void Cleanup()
    {
      this.PropertyChanged -= Own_PropertyChanged;

      base.Cleanup();
    }
  }
}
