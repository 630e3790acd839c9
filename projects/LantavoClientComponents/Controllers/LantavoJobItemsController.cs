#region Using directives

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using De.DorraRo;
using De.DorraRo.FileSystem;
using De.DorraRo.Model;
using De.Lantavo.Printer;

#endregion
namespace De.Lantavo.Client.Common.Controllers
{
  /// <summary>
  /// Provides a (view) model for <see cref="LantavoJobItem"/>s.
  /// </summary>
  /// <inheritdoc cref="ILantavoJobItemsController" />
  /// <inheritdoc cref="ILantavoController" />
  public partial class LantavoJobItemsController
    : LantavoController,
      ILantavoJobItemsController,
      ILantavoServiceCallbackFileDetail,
      ILantavoServiceCallbackJobManagement,
      ILantavoFileDetailsProvider,
      ILantavoJobTemplateSubsetProvider
  {
    #region Private Fields

    private const LantavoJobTypes _jobTypesForTransfer = LantavoJobTypes.Copy | LantavoJobTypes.Replay | LantavoJobTypes.CopyToFile | LantavoJobTypes.Upload;
    private const LantavoJobTypes _jobTypesForScan = LantavoJobTypes.Scan | LantavoJobTypes.ScanToFile;
    private const LantavoJobTypes _jobTypesForCopy = LantavoJobTypes.Copy | LantavoJobTypes.CopyToFile;

    private readonly ILantavoGraphicsEngineController _graphicsEngineController;
    private readonly ILantavoFileTransferController _fileTransferController;
    private readonly ILantavoUserAccountingController _userAccountingController;
    private readonly ILantavoSettingController _settingController;
    private readonly ILantavoFileSystemFactory _fileSystemFactory;
    private readonly ILantavoTargetController _targetController;
    private readonly ILantavoJobTransferManager _jobTransferManager;
    private readonly bool _addPagesSuccessively;
    private LantavoInstalledPrinter _hostPrinter;
    private readonly ConcurrentDictionary<Guid, LantavoJobItemsControllerJobInfo> _jobInfoCatalog;
    private readonly ConcurrentDictionary<Guid, LantavoAccountingSetting> _accountingSettingCatalogByKey;
    private readonly ConcurrentDictionary<LantavoJobTypes, LantavoAccountingSetting> _accountingSettingCatalogByType;
    private readonly ConcurrentDictionary<Guid, LantavoJobItem> _jobItemCatalog;
    private readonly ConcurrentDictionary<Guid, LantavoJobItemsControllerInteractionCard> _interactionCatalog;
    private Task _filesAddingTask;
    private readonly object _filesAddingTaskLock;
    private readonly object _jobCatalogLock;
    private readonly object _jobFilesIndexLock;
    private readonly LantavoTaskExecutionHelper _executorUpdateTemplateSubsets;
    private ILantavoMediaInfoController _mediaInfoController;
    private ILantavoScanAccountingController _scanAccountingController;
    private LantavoAccountingStorageKey _accountingStorageKey;
    private ObservableCollection<LantavoClientTemplateSetting> _templateSettings;
    private readonly IReadOnlyDictionary<Guid, LantavoJobItem> _jobItems;
    private readonly ObservableCollection<LantavoJobTemplateSubset> _jobTemplates;
    private ILantavoGraphicsEngineProvider _graphicsEngineProvider;

    #endregion Private Fields

    #region Protected Properties

    /// <summary>
    /// Provides access to the <see cref="LantavoFrameworkElementProvider"/>, <see cref="LantavoScanJobProvider"/>, <see cref="LantavoMediaInfoSubsetProvider"/>, <see cref="LantavoGraphicsEngineProvider"/> and <see cref="LantavoPageDetailProvider"/>.
    /// </summary>
    protected De.DorraRo.Model.ILantavoProviders Providers { get; }

    /// <summary>
    /// Provides access to an instance of an object providing cached information about graphics engine.
    /// </summary>
    protected ILantavoGraphicsEngineProvider GraphicsEngineProvider
    {
      get { return _graphicsEngineProvider; }

      // The old provider's handlers are removed before the field is replaced, so events from a
      // replaced provider no longer reach this controller. Null is allowed and leaves no
      // subscription.
      private set
      {
        //de-register event handler
        if (_graphicsEngineProvider != null)
        {
          _graphicsEngineProvider.FileDetailsDone -= GraphicsEngineProvider_FileDetailsDone;
          _graphicsEngineProvider.FileDetailsInitialized -= GraphicsEngineProvider_FileDetailsInitialized;
          _graphicsEngineProvider.PageDetailAvailable -= GraphicsEngineProvider_PageDetailAvailable;
        }

        //set DP
        _graphicsEngineProvider = value;

        //register event handler
        if (_graphicsEngineProvider != null)
        {
          _graphicsEngineProvider.FileDetailsDone += GraphicsEngineProvider_FileDetailsDone;
          _graphicsEngineProvider.FileDetailsInitialized += GraphicsEngineProvider_FileDetailsInitialized;
          _graphicsEngineProvider.PageDetailAvailable += GraphicsEngineProvider_PageDetailAvailable;
        }
      }
    }

    #endregion Protected Properties

    #region Public Properties

    public IReadOnlyDictionary<Guid, LantavoJobItem> JobItems
    {
      get { return _jobItems; }
    }

    public ObservableCollection<LantavoJobTemplateSubset> JobTemplateSubsets
    {
      get { return _jobTemplates; }
    }

    #endregion Public Properties

    #region Public Constructors

    public LantavoJobItemsController(
      ILantavoCommunicationContext communicationContext,
      ILantavoChangesManager changesManager,
      ILantavoConnectionController connectionController,
      ILantavoSettingController settingController,
      ILantavoTargetController targetController,
      ILantavoFileTransferController fileTransferController,
      ILantavoUserAccountingController userAccountingController,
      ILantavoMediaInfoController mediaInfoController,
      ILantavoFileSystemFactory fileSystemFactory,
      ILantavoGraphicsEngineController graphicsEngineController,
      ILantavoJobTransferManager jobTransferManager,
      ILantavoScanAccountingController scanAccountingController,
      bool addPagesSuccessively,
      LantavoAccountingStorageKey accountingStorageKey,
      De.DorraRo.Model.ILantavoProviders providers
    )
      : base(communicationContext, changesManager, connectionController)
    {
      if (settingController == null) throw new ArgumentNullException(nameof(settingController));
      if (targetController == null) throw new ArgumentNullException(nameof(targetController));
      if (fileTransferController == null) throw new ArgumentNullException(nameof(fileTransferController));
      if (userAccountingController == null) throw new ArgumentNullException(nameof(userAccountingController));
      if (fileSystemFactory == null) throw new ArgumentNullException(nameof(fileSystemFactory));
      if (mediaInfoController == null) throw new ArgumentNullException(nameof(mediaInfoController));
      if (scanAccountingController == null) throw new ArgumentNullException(nameof(scanAccountingController));
      if (providers == null) throw new ArgumentNullException(nameof(providers));

      //store parameters in local DPs
      _settingController = settingController;
      _targetController = targetController;
      _fileTransferController = fileTransferController;
      _userAccountingController = userAccountingController;
      _fileSystemFactory = fileSystemFactory;
      _addPagesSuccessively = addPagesSuccessively;
      _mediaInfoController = mediaInfoController;
      // jobTransferManager and graphicsEngineController are not null-checked. Both may be absent.
      _jobTransferManager = jobTransferManager;
      _scanAccountingController = scanAccountingController;
      _hostPrinter = null;
      _accountingStorageKey = accountingStorageKey;

      //init local DPs
      _jobInfoCatalog = new ConcurrentDictionary<Guid, LantavoJobItemsControllerJobInfo>();
      _accountingSettingCatalogByKey = new ConcurrentDictionary<Guid, LantavoAccountingSetting>();
      _accountingSettingCatalogByType = new ConcurrentDictionary<LantavoJobTypes, LantavoAccountingSetting>();
      _interactionCatalog = new ConcurrentDictionary<Guid, LantavoJobItemsControllerInteractionCard>();
      _filesAddingTask = null;
      _filesAddingTaskLock = new object();
      _jobCatalogLock = new object();
      _jobFilesIndexLock = new object();
      _jobItemCatalog = new ConcurrentDictionary<Guid, LantavoJobItem>();
      // The read-only wrapper shares the live concurrent dictionary, so JobItems reflects later
      // additions and removals without being rebuilt.
      _jobItems = new ReadOnlyDictionary<Guid, LantavoJobItem>(_jobItemCatalog);
      _jobTemplates = new ObservableCollection<LantavoJobTemplateSubset>();

      //register to events raised by local DPs
      _fileTransferController.FileInteractionReplyProcessed += FileTransferController_FileInteractionReplyProcessed;
      _fileTransferController.FileUploadSenderEvents.FileTransferInitiated += FileUploadSenderEvents_FileTransferInitiated;
      _fileTransferController.FileUploadSenderEvents.FileTransferBegun += FileUploadSenderEvents_FileTransferBegun;
      _fileTransferController.FileUploadSenderEvents.FileTransferEnded += FileUploadSenderEvents_FileTransferEnded;
      _fileTransferController.FileUploadSenderEvents.FileTransferProgressChanged += FileUploadSenderEvents_FileTransferProgressChanged;

      _targetController.TargetsChanged += TargetController_TargetsChanged;
      _targetController.PropertyChanged += TargetController_PropertyChanged;

      ConnectionController.PropertyChanged += ConnectionController_PropertyChanged;
      ConnectionController.RegisterPreviewLogOffCallback(HandleLogOffPendingAsync);

      //update template settings
      _templateSettings = null;
      UpdateTemplateSettings();

      _mediaInfoController.MediaInfoSubsetsForTargetChanged += MediaInfoController_MediaInfoSubsetsForTargetChanged;

      _userAccountingController.AccountingFields.CollectionChanged += AccountingFields_CollectionChanged;
      _userAccountingController.PropertyChanged += UserAccountingController_PropertyChanged;

      //store property in local DP
      Providers = providers;

      // register this instance as implementer of ILantavoFileDetailsProvider
      Providers.FileDetailsProvider = this;

      //init executors
      _executorUpdateTemplateSubsets = new LantavoTaskExecutionHelper("JobItemsController-UpdateTemplateSubsets")
        .SetWorker(UpdateTemplatesViaExecutionHelperAsync);

      // e.g. Jet Preview does not need a graphics engine controller
      if (graphicsEngineController != null)
      {
        _graphicsEngineController = graphicsEngineController;
        _graphicsEngineController.PropertyChanged += GraphicsEngineController_PropertyChanged;
        GraphicsEngineProvider = _graphicsEngineController.GraphicsEngineProvider;
      }

      //complete contructor (adding changes that should be executed if execution mode in machine matches with lantavo distributed app type)
      FinalizeConstructor(
        null,
        new ChangeDictionary
        {
          { LantavoChanges.UpdateTemplates, _executorUpdateTemplateSubsets }
        }
      );
    }

    #endregion Public Constructors

    #region Public Events

    public event EventHandler<LantavoJobInfoChangedEventArgs> JobInfoChanged;
    private void OnJobInfoChanged(LantavoJobInfoChangedEventArgs e) => LantavoNewToolsPortable.Raise(JobInfoChanged, this, e);

    public event EventHandler<LantavoJobItemChangedEventArgs> JobItemChanged;
    private void OnJobItemChanged(LantavoJobItemChangedEventArgs e) => LantavoNewToolsPortable.Raise(JobItemChanged, this, e);

    public event EventHandler<EventArgs> JobTemplateSubsetsChanged;
    private void OnJobTemplateSubsetsChanged() => LantavoNewToolsPortable.Raise(JobTemplateSubsetsChanged, this, new EventArgs());

    #endregion Public Events

    #region Public Methods

    public ILantavoClientJobInfoReadOnly GetJobInfoOrNullByKey(Guid jobKey)
    {
      LantavoJobItemsControllerJobInfo jobInfo;
      // Returns the catalog entry itself through its read-only interface, not a copy.
      if (!_jobInfoCatalog.TryGetValue(jobKey, out jobInfo)) return null;

      return jobInfo;
    }

    public LantavoJobItem GetJobItemOrNullByKey(Guid jobKey)
    {
      LantavoJobItemsControllerJobInfo jobInfo;
      if (!_jobInfoCatalog.TryGetValue(jobKey, out jobInfo)) return null;

      // Also returns null when the job info exists but its job item has not arrived yet.
      return jobInfo.JobItem;
    }

    /// <summary>
    /// Requests a new job item.
    /// </summary>
    /// <param name="jobKey"></param>
    /// <param name="jobType"></param>
    /// <returns></returns>
    public Task<LantavoJobItem> ConstructNewJobItemAsync(Guid jobKey, LantavoJobTypes jobType)
    {
      return RequestJobItemAsync(jobKey, jobType, null, null, LantavoTemplateType.SelectedByServer, Guid.Empty, string.Empty);
    }

    /// <summary>
    /// Requests a new job item.
    /// </summary>
    /// <param name="jobKey"></param>
    /// <param name="jobType"></param>
    /// <param name="doColorDetection"></param>
    /// <param name="ignoreFileExtensionCheck"></param>
    public void ConstructNewJobItem(Guid jobKey, LantavoJobTypes jobType, bool doColorDetection, bool ignoreFileExtensionCheck)
    {
      RequestJobItem(jobKey, jobType, null, null, LantavoTemplateType.SelectedByServer, Guid.Empty, string.Empty, doColorDetection, ignoreFileExtensionCheck);
    }

    /// <summary>
    /// Requests a new job item from a stored job item.
    /// </summary>
    /// <param name="jobKey"></param>
    /// <param name="jobItemId"></param>
    /// <param name="onlyNotPrintedItems"></param>
    /// <param name="securityToken"></param>
    /// <param name="getLastJobTemplate"></param>
    public void ConstructNewJobItemFromExisting(Guid jobKey, long jobItemId, bool onlyNotPrintedItems, string securityToken, bool getLastJobTemplate)
    {
      RequestJobItem(
        jobKey,
        LantavoJobTypes.Replay,
        jobItemId,
        onlyNotPrintedItems,
        getLastJobTemplate ? LantavoTemplateType.LastUsed : LantavoTemplateType.SelectedByServer,
        Guid.Empty,
        securityToken,
        false,
        false
      );
    }

    /// <summary>
    /// Requests a stored job item.
    /// </summary>
    /// <param name="jobKey"></param>
    /// <param name="jobItemId"></param>
    /// <param name="securityToken"></param>
    public void OpenJobItem(Guid jobKey, long jobItemId, string securityToken)
    {
      // Unlike ConstructNewJobItemFromExisting, no filter for printed items is passed.
      RequestJobItem(
        jobKey,
        LantavoJobTypes.Replay,
        jobItemId,
        null,
        LantavoTemplateType.SelectedByServer,
        Guid.Empty,
        securityToken,
        false,
        false
      );
    }

    /// <summary>
    /// Sets a template for the requested job.
    /// </summary>
    /// <param name="jobKey"></param>
    /// <param name="jobType"></param>
    /// <param name="templateId"></param>
    public void ResetJobItem(Guid jobKey, LantavoJobTypes jobType, Guid? templateId)
    {
      // Without a templateId the request overrides no template type (None): the job gets the template of the
      // client's setting for its type, not SelectedByServer as a new job item.
      LantavoTemplateType templateType = LantavoTemplateType.None;
      Guid guid = Guid.Empty;
      if (templateId != null)
      {
        templateType = LantavoTemplateType.Specific;
        guid = (Guid)templateId;
      }

      RequestJobItem(
        jobKey,
        jobType,
        null,
        null,
        templateType,
        guid,
        string.Empty,
        false,
        false
      );
    }

    /// <summary>
    /// Removes a job item including jobFiles from memory and file system.
    /// </summary>
    /// <param name="jobKey"></param>
    public void RemoveJobItemByKey(Guid jobKey)
    {
      RemoveJobInfo(jobKey, true, true);
    }

    /// <summary>
    /// Sets the selected target for the requested job item.
    /// </summary>
    /// <param name="jobKey"></param>
    /// <param name="targetId"></param>
    public void SetTargetForJobItemByKey(Guid jobKey, long targetId)
    {
      LantavoJobItemsControllerJobInfo jobInfo;
      if (_jobInfoCatalog.TryGetValue(jobKey, out jobInfo))
      {
        // The target is kept on the job info even while the job item is still null. The working
        // template is updated only when a job item exists. Unknown keys are ignored.
        jobInfo.TargetId = targetId;
        if (jobInfo.JobItem != null)
        {
          foreach (var jobArea in jobInfo.JobItem.AllJobAreas())
          {
            jobArea.TargetId = targetId;
          }
          if (jobInfo.WorkingTemplate != null)
          {
            foreach (var jobArea in jobInfo.WorkingTemplate.AllJobAreas())
            {
              jobArea.TargetId = targetId;
            }
          }
        }
      }
    }

    /// <summary>
    /// Sends the job item to the server for printing.
    /// </summary>
    /// <param name="jobKey"></param>
    public bool SubmitJobItem(Guid jobKey, LantavoSubmissionMode submissionMode, Guid authenticationToken)
    {
      bool submitted;

      // Storing a job without a job item is refused while secure file shredding is on.
      if (submissionMode == LantavoSubmissionMode.DroppingOnQueueAreaWithoutJobItem)
      {
        // Store should not be activated if secureFileShredding is switched on.
        if (_settingController.Setting.HistoryQueueSetting.SecureFileShredding)
        {
          LantavoTracer.TraceWarning("Trying to store job while secure file shredding is active");
          return false;
        }
      }

      LantavoJobItem jobItem;
      if (TryGetJobItemNotNull(jobKey, out jobItem))
      {
        // A job is submitted only with at least one page and one file. Otherwise it stays in the
        // catalog.
        if (jobItem.JobPages.Any() && jobItem.JobFiles.Any())
        {
          submitted = SubmitJobItem(jobItem, submissionMode, authenticationToken);
          if (submitted)
          {
            // The accounting setting is stored before RemoveJobInfo drops the catalog entry for
            // jobKey.
            StoreAccountingSetting(jobKey, jobItem);
            RemoveJobInfo(jobKey, true, false);
          }

          LantavoTracer.TraceInfo("SubmitJob={0}, submitted={1}.", jobItem, submitted);
        }
        else
        {
          submitted = false;
          LantavoTracer.TraceWarning("SubmitJob={0}, submitted={1}. (no JobPages/JobFiles)", jobItem, submitted);
        }
      }
      else
      {
        submitted = false;
        // Here jobItem is the out value of the failed lookup, not a found item.
        LantavoTracer.TraceWarning("SubmitJob={0}, submitted={1}. (no JobItem for JobKey={2})", jobItem, submitted, jobKey);
      }

      return submitted;
    }

    #region AddFiles

    /// <summary>
    /// Sends request to controller to add new files to a job. Sets a task in execution which will be finished when done.
    /// </summary>
    /// <param name="jobKey">Key of job item to add job files to.</param>
    /// <param name="jobType">JobType of job item to add job files to.</param>
    /// <param name="fileInfos">Collection of file info objects containing all files to put in job.</param>
    /// <param name="neighborJobPage">Optional jobPage which is next to job files to be added.</param>
    /// <param name="ignoreFileExtensionCheckOption">Optional flag to decide, if file extension check should be applied to specific job files or not.</param>
    /// <returns></returns>
    public async Task<int> TriggerAddFilesToJobItemAsync(Guid jobKey, LantavoJobTypes jobType, IEnumerable<ILantavoFileInfoBasic> fileInfos, LantavoJobPage neighborJobPage = null, bool? ignoreFileExtensionCheckOption = null)
    {
      var result = await AddFilesAsync(jobKey, fileInfos, jobType, neighborJobPage, ignoreFileExtensionCheckOption);

      // Only the reference is read under the lock, because awaiting is not allowed inside a lock.
      // The task awaited may belong to another caller, and this call returns only after that
      // pending file-adding work has finished.
      Task task;
      lock (_filesAddingTaskLock)
      {
        task = _filesAddingTask;
      }

      if (task != null)
      {
        await task;
      }

      return result;
    }

    #endregion AddFiles

    #region DeleteFiles

    /// <summary>
    /// Deletes a list of job files from a job.
    /// </summary>
    /// <param name="jobKey"></param>
    /// <param name="jobFiles"></param>
    public bool DeleteJobFilesFromJobItem(Guid jobKey, IEnumerable<LantavoJobFile> jobFiles)
    {
      LantavoJobItem jobItem;
      if (TryGetJobItemNotNull(jobKey, out jobItem))
      {
        if (jobFiles != null)
        {
          // Only files that belong to this job item, matched by Id, are detached. The whole list
          // is still passed on to HandleJobFilesRemoval.
          var removedJobFiles =
            jobFiles.Where(jf => jf != null && jf.JobItem != null && jf.JobItem.Id == jobItem.Id);
          foreach (var jobFile in removedJobFiles)
          {
            // This lock pairs with the lock on the file in the constructed and detail-initialized
            // callbacks, which check JobItem before merging.
            lock (jobFile)
            {
              jobFile.JobItem = null;
            }
          }

          HandleJobFilesRemoval(jobFiles);
        }
        // Returns true whenever the job item exists, even when jobFiles is null and nothing is
        // removed.
        return true;
      }

      return false;
    }

    #endregion DeleteFiles

    #endregion Public Methods

    #region Callback-method-implementations of ILantavoServiceCallbackJobManagement

    /// <summary>
    /// Handles preprocessing of job item requests. 
    /// Is called via service callback implementation class which is been registered by ILantavoCommunicationProvider within lantavo machine when connection will be established to central server.
    /// </summary>
    /// <param name="result">Result of operation</param>
    /// <param name="customId">User defined custom id of job item</param>
    /// <param name="jobItem">The the requested job item.</param>
    /// <param name="templateId">The Guid of the job template.</param>
    /// <param name="templateJob">The requested job template.</param>
#pragma warning disable S3776 // Cognitive Complexity of methods should not be too high
    public void ServiceCallbackHandleJobItemResult(LantavoJobItemResult result, Guid customId, LantavoJobItem jobItem, Guid templateId, LantavoJobItem templateJob)
#pragma warning restore S3776 // Cognitive Complexity of methods should not be too high
    {
      // Both checks only trace. An empty templateId or a template without exactly one file still
      // goes on into the catalog.
      if (templateId == Guid.Empty)
      {
        LantavoTracer.TraceError("The templateId of the requested job with the customId {0} is Guid.Empty.", customId);
      }

      if (templateJob != null)
      {
        if ((templateJob.JobFiles == null) || (templateJob.JobFiles.Count != 1))
        {
          LantavoTracer.TraceError("A template must have exactly one file but has {0}.", (templateJob.JobFiles == null) ? 0 : templateJob.JobFiles.Count);
        }
      }

      //In synchron mode of communication library this call should not block thread otherwise
      //the system couldn't process the routed answer of the service -> deadlock.
      LantavoDispatcherHelper.RunNormalPriorityAsync(
        () =>
        {
          // The lookup and the clearing of CustomId run under _jobCatalogLock. Once cleared, a
          // later result with the same customId finds no job and is ignored, so each request takes
          // at most one result.
          lock (_jobCatalogLock)
          {
            var jobInfoKeys = _jobInfoCatalog
              .GetKeys(x => x.CustomId.HasValue && x.CustomId.Value == customId);

            foreach (var jobKey in jobInfoKeys)
            {
              _jobInfoCatalog[jobKey].CustomId = null;
            }

            int count = jobInfoKeys.Count();
            if (count > 0)
            {
              if (count > 1)
              {
                LantavoTracer.TraceThisCannotHappen("{1} jobs found for CustomId '{0}'. (Taking first.)", customId, count);
              }

              // Every matching entry has had its CustomId cleared, but only the first one receives
              // the job item and template.
              Guid jobKey = jobInfoKeys.First();
              // Accounting is applied only to a job item without pages. An item that already
              // carries pages keeps its own accounting setting.
              if ((jobItem != null) && (!jobItem.JobPages.Any()))
              {
                ApplyAccountingSetting(jobKey, jobItem);
                if (templateJob != null && jobItem.AccountingSetting != null)
                {
                  // The template gets the job item's accounting setting, so both describe the same
                  // accounting. Refresh runs after both are applied.
                  ApplyAccountingSetting(jobItem.AccountingSetting, templateJob);
                  jobItem.AccountingSetting.Refresh();
                }
              }

              // Enforcement only raises Off to CentrallyTriggeredIfSet. Any other secure-printing
              // mode on the item or template is left as the server sent it.
              if (_userAccountingController.EnforceSecuredPrint)
              {
                if (jobItem != null && jobItem.SecurePrintingMode == LantavoSecurePrintingMode.Off)
                {
                  jobItem.SecurePrintingMode = LantavoSecurePrintingMode.CentrallyTriggeredIfSet;
                }

                if (templateJob != null && templateJob.SecurePrintingMode == LantavoSecurePrintingMode.Off)
                {
                  templateJob.SecurePrintingMode = LantavoSecurePrintingMode.CentrallyTriggeredIfSet;
                }
              }

              // The job info is stored before the file statuses and print-quality settings below
              // are updated. Files that come with the result are then marked as fully prepared.
              AddOrUpdateJobInfo(jobKey, jobItem, templateId, templateJob, result, false, false);

              //Update PreparationStatus in JobFiles
              if (jobItem != null)
              {
                foreach (LantavoJobFile jf in jobItem.JobFiles)
                {
                  jf.SetPreparationStatusFinished();
                }

                //Update PlexTop/BottomQualityChoiceSetting
                foreach (LantavoJobArea jobArea in jobItem.AllJobAreas())
                {
                  jobArea.UpdateUnitaryPrintQualitySetting();
                }
              }
            }
          }
        }
      ).WaitNotWithoutTracing();
    }

    /// <summary>
    /// Handles preprocessing of job file constructed events related to file interactions.
    /// Is called via service callback implementation class which is been registered by ILantavoCommunicationProvider within lantavo machine when connection will be established to central server.
    /// </summary>
    /// <param name="interactionId">Id of file interaction.</param>
    /// <param name="customId">UserId of file interaction.</param>
    /// <param name="jobFile">The requested job file.</param>
    public void ServiceCallbackHandleJobFileConstructed(Guid interactionId, Guid? customId, LantavoJobFile jobFile)
    {
      //Check parameters
      string errors = string.Empty;

      // Both checks are collected before returning, so the trace names every missing argument at
      // once.
      errors += customId.HasValue ? string.Empty : $"'{nameof(customId)}' is null.\n";
      errors += jobFile != null ? string.Empty : $"'{nameof(jobFile)}' is null.\n";
      if (!string.IsNullOrEmpty(errors))
      {
        LantavoTracer.TraceThisCannotHappen(LantavoNewToolsPortable.FlatLine(errors));
        return;
      }

      Guid jobKey = (Guid)customId;

      //store JobFile in interation card dictionary
      SetJobFileForFileInteraction(interactionId, jobFile);

      //sub execution 1 -- Store file in JobItem
      AddSubProcessForFileInteraction(
        interactionId,
        false, // only first page of job file displays cancel button
        1,
        (jf, fi) =>
        {
          // FileIndex is a short, so fi is narrowed and must stay within short range.
          jf.FileIndex = (short)fi;
          jf.PreparationProgress = 0;
          jf.PreparationStatus = LantavoPreparationStatuses.None;

          LantavoJobItem jobItem;
          if (TryGetJobItemNotNull(jobKey, out jobItem))
          {
            // The returned flag marks reconstruction from a backup. No pages are passed yet,
            // because pages arrive in the file-detail steps.
            bool isReconstructionMode = CopyContentFromBackup(jobKey, fi, jf, null);

            SetTargetToJobAreas(jobKey, jf.AllJobAreas());

            //Add JobFile sorted by FileIndex
            LantavoJobFile jobFileAfter;
            // Keeps JobFiles in ascending FileIndex order while callbacks for several files of one
            // job run at once. A file whose index equals an existing one goes after it. For
            // example, inserting index 3 into 0, 2, 5 puts it at position 2, before 5.
            lock (_jobFilesIndexLock)
            {
              jobFileAfter = jobItem.JobFiles.FirstOrDefault(x => x.FileIndex > jf.FileIndex);
              if (jobFileAfter != null)
              {
                int index = jobItem.JobFiles.IndexOf(jobFileAfter);
                jobItem.JobFiles.Insert(index, jf);
              }
              else
              {
                jobItem.JobFiles.Add(jf);
              }
            }

            ReorderDuringReconstruction(jf.JobItem, isReconstructionMode);

            // This lock pairs with the lock on each file in DeleteJobFilesFromJobItem. A file
            // deleted meanwhile has JobItem null and is not merged.
            lock (jf)
            {
              if (jf.JobItem != null && jf.JobItem.JobPages != null)
              {
                //Set related jobPage if available
                var jobPage = jf.JobItem.JobPages.FirstOrDefault(x => x.PlaceholderSetting != null && x.PlaceholderSetting.FileIndex == jf.FileIndex);
                if (jobPage != null)
                {
                  jf.MergeJobPageIntoJobFile(jobPage, null);
                }
                else
                {
                  //replacement logic of jobPages will take care about removing placeholders, if needed
                  jf.JobItem = null;
                }
              }
            }
          }
          else
          {
            LantavoTracer.TraceInfo("Couldn't find the JobItem for job key {0}", jobKey);
          }
        }
      );
    }

    /// <summary>
    /// Handles preprocessing of filedetail initializied events related to file interactions.
    /// Is called via service callback implementation class which is been registered by ILantavoCommunicationProvider within lantavo machine when connection will be established to central server.
    /// </summary>
    /// <param name="interactionId">Id of file interaction.</param>
    /// <param name="customId">UserId of file interaction.</param>
    /// <param name="jobFile">The requested job file.</param>
    public void ServiceCallbackHandleFileDetailInitialized(Guid interactionId, Guid? customId, LantavoJobFile jobFile)
    {
      //Check parameters
      string errors = string.Empty;
      errors += customId.HasValue ? string.Empty : $"'{nameof(customId)}' is null.\n";
      errors += jobFile != null ? string.Empty : $"'{nameof(jobFile)}' is null.\n";
      if (!string.IsNullOrEmpty(errors))
      {
        LantavoTracer.TraceThisCannotHappen(LantavoNewToolsPortable.FlatLine(errors));
        return;
      }

      Guid jobKey = (Guid)customId;

      //Only respected in full preview mode. This enables the user to see every single page of the job appearing in preview 
      //one-by-one
      if (_addPagesSuccessively)
      {
        //sub execution 3 -- Add initialized JobPages for viewing
        AddSubProcessForFileInteraction(
          interactionId,
          false, // only first page of job file displays cancel button
          3,
          (jf, fi) =>
          {
            // Skips files that were deleted or detached in step 1 because no placeholder page
            // matched.
            lock (jf)
            {
              if (jf.JobItem != null)
              {
                // Backup content and targets are applied to the callback's jobFile, which is then
                // merged into the stored file jf.
                bool isReconstructionMode = CopyContentFromBackup(jobKey, fi, jobFile, jobFile.JobPages);

                SetTargetToJobAreas(jobKey, jobFile.AllJobAreas());

                jf.MergeJobFileIntoJobFile(jobFile);

                ReorderDuringReconstruction(jf.JobItem, isReconstructionMode);
              }
            }
          }
        );

        //sub execution 4 .. x -- Add page details while they become available
        for (int pageIndex = 0; pageIndex < jobFile.FileDetail.PageDetails.Count; pageIndex++)
        {
          AddSubProcessForFileInteraction(
            interactionId,
            false, // this section does not need any update on the UI
            4 + pageIndex,
            (jf, fi) =>
            {
              // No action needed; page details are handled when the page detail event is raised
            }
          );
        }
      }
    }

    #endregion Callback-method-implementations of ILantavoServiceCallbackJobManagement
  }
}
