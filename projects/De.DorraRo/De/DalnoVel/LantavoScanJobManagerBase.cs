namespace De.DalnoVel
{
    using De.DorraRo;
    using De.DorraRo.Model;
    using De.Lantavo.GraphicsEngine;
    using De.MidaNor;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;

    /// <summary>
    ///     Turns scanned job files into their output files: each file of a scan job is post-processed by the graphics
    ///     engine (crop, filters, stamp, border) into the file its upload helper names, then handed to the upload.
    ///     One job is processed at a time; when it is done a new one is requested.
    /// </summary>
    public abstract class LantavoScanJobManagerBase : IDisposable
    {
    #region Private Fields

        private readonly ILantavoGraphicsCoreCommandManager _graphicsCoreCommandManager;
        private readonly object _lock = new object();
        private readonly Dictionary<LantavoJobFile, MidaNorUploadHelper> _filesInProcess = new Dictionary<LantavoJobFile, MidaNorUploadHelper>();
        private bool _disposed;

    #endregion

    #region Constructors

        protected LantavoScanJobManagerBase(ILantavoGraphicsCoreCommandManager graphicsCoreCommandManager)
        {
            if (graphicsCoreCommandManager == null) throw new ArgumentNullException("graphicsCoreCommandManager");

            this._graphicsCoreCommandManager = graphicsCoreCommandManager;
            this._graphicsCoreCommandManager.ExecutingCommandFinished += this.GraphicsCoreCommandManager_ExecutingCommandFinished;
            this._graphicsCoreCommandManager.ExecutingCommandError += this.GraphicsCoreCommandManager_ExecutingCommandError;
            this._graphicsCoreCommandManager.ExecutingCommandCanceled += this.GraphicsCoreCommandManager_ExecutingCommandError;
        }

    #endregion

    #region Properties

        /// <summary>
        ///     The folder the graphics engine writes its debug files to.
        /// </summary>
        protected string GraphicsEngineDebugPath { get; set; }

    #endregion

    #region Public Methods

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

    #endregion

    #region Protected Methods

        /// <summary>
        ///     True while no job is in process.
        /// </summary>
        protected bool CanAcceptScanJob()
        {
            lock (this._lock)
            {
                return !this._disposed && this._filesInProcess.Count == 0;
            }
        }

        /// <summary>
        ///     Starts the post-processing of every scanned file of the job; false when the job has none to process.
        /// </summary>
        protected bool AddJobItemForProcessing(LantavoJobItem jobItem)
        {
            if (jobItem == null) throw new ArgumentNullException("jobItem");

            var jobFiles = jobItem.JobFiles.Where(x => x.ScanSetting != null).ToList();
            if (jobFiles.Count == 0)
            {
                LantavoTracer.TraceInfo("Scan job {0} has no file to process.", jobItem.Id);
                return false;
            }

            foreach (var jobFile in jobFiles)
            {
                var scanSetting = jobFile.ScanSetting;
                var uploadHelper = this.GetMailboxUploadHelper(scanSetting.FileDestinationFolder, scanSetting.FileName, scanSetting.FileFormatOutputSetting, scanSetting.FileMailboxId, scanSetting.DoIncrementFileName);
                lock (this._lock)
                {
                    this._filesInProcess[jobFile] = uploadHelper;
                }

                this.SetScanStatus(jobFile, LantavoProcessingStatuses.Processing);
                var outputFile = uploadHelper.TemporaryFilePathNeeded ? uploadHelper.TemporaryFullFilePath : uploadHelper.FinalFullFilePath;
                var commandParameter = new LantavoGffCommandParameterScanProcessing(LantavoGffCommandPriority.Normal, jobFile.FileDetail.FilePoolFileName, jobFile, outputFile, null,
                    this.GetExpandedStampSetting(jobFile), this.GetNeedDemoStamp(jobFile), this.GetLeadingTrailingEdge(jobFile), false, jobFile, null);
                this._graphicsCoreCommandManager.AddCommandFromParameter(commandParameter);
            }

            return true;
        }

        /// <summary>
        ///     Runs the worker of a task execution helper.
        /// </summary>
        protected static void TriggerTask(LantavoTaskExecutionHelper taskExecutionHelper)
        {
            if (taskExecutionHelper == null) throw new ArgumentNullException("taskExecutionHelper");

            taskExecutionHelper.RunAsync();
        }

        /// <summary>
        ///     Asks for the next scan job; nothing by default.
        /// </summary>
        protected virtual void TriggerRequestNewJob()
        {
        }

        /// <summary>
        ///     Hands the output file of a job file to its upload; the upload ends with <see cref="HandleUploadFinished" />.
        /// </summary>
        protected abstract void HandleFileUpload(MidaNorUploadHelper mailboxUploadHelper, LantavoJobFile jobFile);

        /// <summary>
        ///     Names the output file of a job file in its destination.
        /// </summary>
        protected abstract MidaNorUploadHelper GetMailboxUploadHelper(string fileDestinationFolder, string fileName, LantavoFileFormatOutputSetting fileFormatSetting, int fileMailboxId, bool doIncrementFileName);

        /// <summary>
        ///     The stamp of a job file with its placeholders expanded.
        /// </summary>
        protected abstract LantavoStampSetting GetExpandedStampSetting(LantavoJobFile jobFile);

        /// <summary>
        ///     Whether the output gets the demo stamp; none by default.
        /// </summary>
        protected virtual bool GetNeedDemoStamp(LantavoJobFile jobFile)
        {
            return false;
        }

        /// <summary>
        ///     The border added to the leading and trailing edge; none by default.
        /// </summary>
        protected virtual LantavoMillimeterBorder GetLeadingTrailingEdge(LantavoJobFile jobFile)
        {
            return null;
        }

        protected virtual void SetScanStatus(LantavoJobFile jobFile, LantavoProcessingStatuses status)
        {
            if (jobFile == null) throw new ArgumentNullException("jobFile");

            jobFile.ScanSetting.ScanStatus = status;
        }

        protected virtual void SetScanStatusAndFileSize(LantavoJobFile jobFile, LantavoProcessingStatuses status, long fileSize)
        {
            if (jobFile == null) throw new ArgumentNullException("jobFile");

            jobFile.ScanSetting.ResultingFileSize = fileSize;
            this.SetScanStatus(jobFile, status);
        }

        /// <summary>
        ///     The output file of a job file was written; it is sent.
        /// </summary>
        protected virtual void HandleFileConversionFinished(LantavoJobFile jobFile)
        {
            if (jobFile == null) throw new ArgumentNullException("jobFile");

            this.SetScanStatus(jobFile, LantavoProcessingStatuses.Sending);
        }

        /// <summary>
        ///     The upload of a job file ended: its status becomes done or error; when the job's last file ended, a new
        ///     job is requested.
        /// </summary>
        protected virtual void HandleUploadFinished(LantavoJobFile jobFile, bool success)
        {
            if (jobFile == null) throw new ArgumentNullException("jobFile");

            jobFile.ScanSetting.FinishedAt = DateTime.Now;
            this.SetScanStatus(jobFile, success ? LantavoProcessingStatuses.ScanDone : LantavoProcessingStatuses.Error);
            this.EndFileProcessing(jobFile);
        }

        protected virtual void Dispose(bool disposing)
        {
            lock (this._lock)
            {
                if (this._disposed)
                {
                    return;
                }

                this._disposed = true;
                this._filesInProcess.Clear();
            }

            if (disposing)
            {
                this._graphicsCoreCommandManager.ExecutingCommandFinished -= this.GraphicsCoreCommandManager_ExecutingCommandFinished;
                this._graphicsCoreCommandManager.ExecutingCommandError -= this.GraphicsCoreCommandManager_ExecutingCommandError;
                this._graphicsCoreCommandManager.ExecutingCommandCanceled -= this.GraphicsCoreCommandManager_ExecutingCommandError;
            }
        }

    #endregion

    #region Private Methods

        private void EndFileProcessing(LantavoJobFile jobFile)
        {
            bool jobEnded;
            lock (this._lock)
            {
                this._filesInProcess.Remove(jobFile);
                jobEnded = this._filesInProcess.Count == 0;
            }

            if (jobEnded)
            {
                this.TriggerRequestNewJob();
            }
        }

        private bool TryGetFileInProcess(LantavoExecutingCommandEventArgs e, out LantavoJobFile jobFile, out MidaNorUploadHelper uploadHelper)
        {
            jobFile = (e?.CommandParameter as LantavoGffCommandParameterScanProcessing)?.JobFile;
            uploadHelper = null;
            lock (this._lock)
            {
                return jobFile != null && this._filesInProcess.TryGetValue(jobFile, out uploadHelper);
            }
        }

        private void GraphicsCoreCommandManager_ExecutingCommandFinished(object sender, LantavoExecutingCommandEventArgs e)
        {
            try
            {
                LantavoJobFile jobFile;
                MidaNorUploadHelper uploadHelper;
                if (this.TryGetFileInProcess(e, out jobFile, out uploadHelper))
                {
                    var outputFile = new FileInfo(uploadHelper.TemporaryFilePathNeeded ? uploadHelper.TemporaryFullFilePath : uploadHelper.FinalFullFilePath);
                    this.SetScanStatusAndFileSize(jobFile, LantavoProcessingStatuses.Scanned, outputFile.Exists ? outputFile.Length : 0L);
                    this.HandleFileConversionFinished(jobFile);
                    this.HandleFileUpload(uploadHelper, jobFile);
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        private void GraphicsCoreCommandManager_ExecutingCommandError(object sender, LantavoExecutingCommandEventArgs e)
        {
            try
            {
                LantavoJobFile jobFile;
                MidaNorUploadHelper uploadHelper;
                if (this.TryGetFileInProcess(e, out jobFile, out uploadHelper))
                {
                    LantavoTracer.TraceError("The scan processing of job file {0} (job {1}) failed.", jobFile.Id, jobFile.JobItem.Id);
                    this.SetScanStatus(jobFile, LantavoProcessingStatuses.Error);
                    this.EndFileProcessing(jobFile);
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

    #endregion
    }
}
