namespace De.Lantavo.Client.RichClient.ViewModels {
  using System;
  using System.Collections.Specialized;
  using System.ComponentModel;
  using System.Linq;

  using De.Lantavo.Client.Common.Controllers;
  using De.Lantavo.Client.XamlTools;
  using De.Lantavo.Client.XamlTools.ViewModels;
  using De.DorraRo;
  using De.DorraRo.Model;

  using Ninject;

  /// <summary>
  /// Server status view model for the "CadClient" feature part that follows the scan status and
  /// file name of the most recently added job-history entry.
  /// </summary>
  [LantavoFeaturePart(
    "CadClient")]
  public class LantavoServerStatusViewModel : LantavoServerStatusViewModelBase {
    private ILantavoClientScanJobManager _scanJobManager;
    /// <summary>
    /// The only job file whose PropertyChanged is subscribed; it is replaced on every Add to the
    /// history.
    /// </summary>
    private LantavoJobFileSubset _lastSubmittedJobFile;

    #region Properties

    #region CurrentScanJobStatus

    /// <summary>
    /// The <see cref="CurrentScanJobStatus" /> property's name.
    /// </summary>
    public const string CurrentScanJobStatusPropertyName = "CurrentScanJobStatus";

    /// <summary>
    /// The current scan job status
    /// </summary>
    private LantavoProcessingStatuses _currentScanJobStatus;

    /// <summary>
    /// Gets the CurrentScanJobStatus property.
    /// Changes to that property's value raise the PropertyChanged event.
    /// </summary>
    /// <value>The current scan job status.</value>
    public LantavoProcessingStatuses CurrentScanJobStatus {
      get {
        return this._currentScanJobStatus;
      }

      private set {
        // Equal values return early so no redundant change notification is raised.
        if (this._currentScanJobStatus == value) {
          return;
        }

        this._currentScanJobStatus = value;
        this.RaisePropertyChanged(CurrentScanJobStatusPropertyName);
      }
    }

    /// <summary>
    /// Gets the current name of the scan job file.
    /// </summary>
    /// <value>The name of the current scan job file.</value>
    public string CurrentScanJobFileName
    {
      get { return _currentScanJobFileName; }
      private set
      {
        if (_currentScanJobFileName == value)
        {
          return;
        }
        _currentScanJobFileName = value;
        RaisePropertyChanged(CurrentScanJobFileNamePropertyName);
      }
    }

    #endregion

    #endregion

    #region Ctor/Dtor

    /// <summary>
    /// Initializes a new instance of the <see cref="LantavoServerStatusViewModel" /> class.
    /// </summary>
    /// <param name="connectionController">The connection controller.</param>
    /// <param name="jobItemsController">The job items controller.</param>
    /// <param name="fileTransferController">The file transfer controller.</param>
    /// <param name="scanJobManager">The scan job manager.</param>
    /// <exception cref="System.ArgumentNullException">
    /// scanJobManager
    /// </exception>
    [Inject]
    public LantavoServerStatusViewModel(ILantavoConnectionController connectionController, ILantavoJobItemsController jobItemsController, ILantavoFileTransferController fileTransferController, ILantavoClientScanJobManager scanJobManager)
      : base(connectionController, jobItemsController, fileTransferController) {
      if (scanJobManager == null) {
        throw new ArgumentNullException("scanJobManager");
      }

      this._scanJobManager = scanJobManager;
      // Subscription to the shared history collection; Cleanup must remove it or the manager keeps
      // this instance alive.
      ((INotifyCollectionChanged)this._scanJobManager.JobHistory).CollectionChanged += this.JobHistory_CollectionChanged;
    }

    /// <summary>
    /// Handles the CollectionChanged event of the jobHistory control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="NotifyCollectionChangedEventArgs" /> instance containing the event data.</param>
    private void JobHistory_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
      // Only Add matters; Remove, Reset and other actions leave the tracked job file as it is.
      if (e.Action != NotifyCollectionChangedAction.Add) {
        return;
      }

      // Only the first added item of the LantavoJobItemSubset type counts, and only its first job
      // file; a batch of several additions tracks just that one.
      var lastSubmittedJobItem = e.NewItems.OfType<LantavoJobItemSubset>().FirstOrDefault();
      var lastSubmittedJobFile = lastSubmittedJobItem?.JobFileSubsets.FirstOrDefault();
      // Resets to the zero status value and an empty name, so an added item with no job file
      // leaves the display cleared.
      this.CurrentScanJobStatus = 0;
      this.CurrentScanJobFileName = string.Empty;

      // Detaching from the previous file first means at most one file is observed at a time.
      if (this._lastSubmittedJobFile != null) {
        this._lastSubmittedJobFile.PropertyChanged -= this.LastSubmittedScanSetting_PropertyChanged;
      }

      this._lastSubmittedJobFile = lastSubmittedJobFile;

      if (this._lastSubmittedJobFile != null) {
        this._lastSubmittedJobFile.PropertyChanged += this.LastSubmittedScanSetting_PropertyChanged;
        // Takes the current values straight away, because a status already set before subscription
        // raises no event.
        this.CurrentScanJobStatus = this._lastSubmittedJobFile.ScanStatus;
        this.CurrentScanJobFileName = this._lastSubmittedJobFile.ScanFileName;
      }
    }

    /// <summary>
    /// Handles the PropertyChanged event of the lastSubmittedScanSetting control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="PropertyChangedEventArgs" /> instance containing the event data.</param>
    private void LastSubmittedScanSetting_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      try
      {
        switch (e.PropertyName)
        {
          // Only the status is kept live; a later change to ScanFileName is not picked up.
          case "ScanStatus":
            this.CurrentScanJobStatus = this._lastSubmittedJobFile.ScanStatus;
            break;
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
    public override void Cleanup() {
      if (this._lastSubmittedJobFile != null) {
        this._lastSubmittedJobFile.PropertyChanged -= this.LastSubmittedScanSetting_PropertyChanged;
      }

      ((INotifyCollectionChanged)this._scanJobManager.JobHistory).CollectionChanged -= this.JobHistory_CollectionChanged;

      base.Cleanup();
    }


    /// <summary>
    /// The <see cref="CurrentScanJobFileName"/> property's name.
    /// </summary>
    public const string CurrentScanJobFileNamePropertyName = "CurrentScanJobFileName";

    /// <summary>
    /// Backing field of <see cref="CurrentScanJobFileName"/>.
    /// </summary>
    private string _currentScanJobFileName;

    #endregion
  }
}
