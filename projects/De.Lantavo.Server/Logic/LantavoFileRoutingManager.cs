namespace De.Lantavo.Server.Logic
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using System.IO;
    using System.Globalization;

    using Ninject;

    using De.DorraRo;

    /// <summary>
    /// This splits the existing manager and puts some runtime functions into this((internal) class.
    /// The reason is that we want to test the core functionality in the superclass without the need 
    /// of a full system in place.
    /// </summary>
    public sealed class LantavoFileRoutingManager : LantavoFileRoutingManagerOffline, ILantavoFileRoutingManager
    {
        /// <summary>
        /// Kept here as well as passed to the base class because the file size detection in this
        /// class calls it directly.
        /// </summary>
        private readonly ILantavoFileDetailManager _fileDetailManager;

        private readonly ILantavoTargetManager _targetManager;

        private readonly ILantavoMediaManager _mediaManager;

        private readonly ILantavoSoftwareUpdateManager _softwareUpdateManager;

        [Inject]
        [LantavoTraceEntryExit]
        public LantavoFileRoutingManager(
            ILantavoCallbackManager callbackManager,
            IMidaNorManager mailboxManager,
            ILantavoFilePoolManager filePoolManager,
            ILantavoFileDetailManager fileDetailManager,
            ILantavoJobManager jobManager,
            ILantavoImagePresetManager imagePresetManager,
            ILantavoFontPresetManager fontPresetManager,
            ILantavoTargetManager targetManager,
            ILantavoMediaManager mediaManager,
            ILantavoSoftwareUpdateManager softwareUpdateManager)
            : base(callbackManager, mailboxManager, filePoolManager, fileDetailManager, jobManager, imagePresetManager, fontPresetManager)
        {
            // The first seven managers are checked by the base constructor; only the three used
            // only by this class are checked here.
            if (targetManager == null)
            {
                throw new ArgumentNullException("targetManager");
            }
            
            if (mediaManager == null)
            {
                throw new ArgumentNullException("mediaManager");
            }

            if (softwareUpdateManager == null)
            {
                throw new ArgumentNullException("softwareUpdateManager");
            }

            _fileDetailManager = fileDetailManager;
            _targetManager = targetManager;
            _mediaManager = mediaManager;
            _softwareUpdateManager = softwareUpdateManager;
        }

        #region LantavoFileRoutingManagerOffline overrides

        /// <summary>
        /// This is called if a client raised a file request.
        /// Overwrite it to add handling of some categories.
        /// If you handle something in this class, you need to return true for that case and now further will be called by the base class.
        /// </summary>
        /// <param name="interactionCard">
        /// The interaction card where the file was requested.
        /// </param>
        /// <returns><c>true</c> iff this function handled the download request.</returns>
        protected override bool DoHandleInitiateFileInteraction(LantavoFileInteractionCard interactionCard)
        {
            if (interactionCard == null)
            {
                throw new ArgumentNullException("interactionCard");
            }

            // Every category handled here returns true so the base class does nothing more for it.
            // Any other category falls through to the base class.
            switch (interactionCard.InteractionCategory)
            {
                case LantavoInteractionCategory.FileForAdd:
                    this.HandleFileForAdd(interactionCard);
                    return true;
                // File size detection has no case in the download-finished switch because it never
                // requests a download through this class.
                case LantavoInteractionCategory.ExtendedFileSizeDetection:
                    this.HandleExtendedFileSizeDetection(interactionCard);
                    return true;
                case LantavoInteractionCategory.PrinterPackage:
                    this.HandlePrinterPackage(interactionCard);
                    return true;
                case LantavoInteractionCategory.UpdatePackage:
                    this.HandleUpdatePackage(interactionCard);
                    return true;
                case LantavoInteractionCategory.MediaPackage:
                    this.HandleMediaPackage(interactionCard);
                    return true;
                default:
                    break;
            }

            return base.DoHandleInitiateFileInteraction(interactionCard);
        }

        /// <summary>
        /// This is called if the mailbox manger finnished downloading a file it was requested to download.
        /// Overwrite it to add handling of some categories.
        /// If you handle something in this class, you need to return true for that case and now further will be called by the base class.
        /// </summary>
        /// <param name="successful">
        /// States whether the file was downloaded successfully or not.
        /// In this class it might happen that no file was requested because the job was cancelled after requesting the file.
        /// </param>
        /// <param name="interactionCard">
        /// The interaction card where the file was requested.
        /// </param>
        /// <param name="filePath">
        /// The path where the file was saved on the computer if the download was successful.
        /// </param>
        /// <returns><c>true</c> iff this function handled the download request.</returns>
        protected override bool DoMailboxManagerDownloadFinished(bool successful, LantavoFileInteractionCard interactionCard, string filePath)
        {
            if (interactionCard == null)
            {
                throw new ArgumentNullException("interactionCard");
            }

            // This switch has to stay in step with the one for initiating the interaction. A
            // category that starts a download here must also be finished here, or the base class
            // would get its completion.
            switch (interactionCard.InteractionCategory)
            {
                case LantavoInteractionCategory.FileForAdd:
                    this.FinishFileForAdd(successful, interactionCard, filePath);
                    return true;
                case LantavoInteractionCategory.PrinterPackage:
                    this.FinishPrinterPackage(successful, interactionCard, filePath);
                    return true;
                case LantavoInteractionCategory.UpdatePackage:
                    this.FinishUpdatePackage(successful, interactionCard, filePath);
                    return true;
                case LantavoInteractionCategory.MediaPackage:
                    this.FinishMediaPackage(successful, interactionCard, filePath);
                    return true;
                default:
                    break;
            }

            return base.DoMailboxManagerDownloadFinished(successful, interactionCard, filePath);
        }
        #endregion

        #region FileForAdd
        /// <summary>
        /// This is called if a client raised a file request with category <see cref="LantavoInteractionCategory.FileForAdd"/>.
        /// </summary>
        /// <param name="interactionCard">
        /// The interaction card where the file was requested.
        /// </param>
        [LantavoTraceEntryExit]
        private void HandleFileForAdd(LantavoFileInteractionCard interactionCard)
        {
            if (interactionCard == null)
            {
                throw new ArgumentNullException("interactionCard");
            }

            // The template id is required for adding files to a job and is checked before the
            // category, so a missing id throws even if the category is wrong.
            if (!interactionCard.TemplateId.HasValue)
            {
                throw new ArgumentException("The ID of the template must not be null.", "interactionCard");
            }

            // The dispatcher only calls this for the matching category. A mismatch is traced and
            // ignored rather than thrown.
            if (interactionCard.InteractionCategory != LantavoInteractionCategory.FileForAdd)
            {
                LantavoTracer.TraceThisCannotHappen(
                    "InteractionCategory is '{0}' instead of '{1}'.",
                    interactionCard.InteractionCategory,
                    LantavoInteractionCategory.FileForAdd);
                return;
            }

            this.DoHandleFileForAdd(interactionCard);
        }

        /// <summary>
        /// This is called if the mailbox manger finnished downloading a file it was requested to download.
        /// </summary>
        /// <param name="successful">
        /// States whether the file was downloaded successfully or not.
        /// In this class it might happen that no file was requested because the job was cancelled after requesting the file.
        /// </param>
        /// <param name="interactionCard">
        /// The interaction card where the file was requested.
        /// </param>
        /// <param name="filePath">
        /// The path where the file was saved on the computer if the download was successful.
        /// </param>
        [LantavoTraceEntryExit]
        private void FinishFileForAdd(bool successful, LantavoFileInteractionCard interactionCard, string filePath)
        {
            if (interactionCard == null)
            {
                throw new ArgumentNullException("interactionCard");
            }

            if (!interactionCard.TemplateId.HasValue)
            {
                throw new ArgumentException("The ID of the template must not be null.", "interactionCard");
            }

            this.DoFinishFileForAdd(successful, interactionCard, filePath);
        }
        #endregion

        #region ExtendedFileSizeDetection
        /// <summary>
        /// This is called if a client raised a file request with category <see cref="LantavoInteractionCategory.ExtendedFileSizeDetection"/>.
        /// </summary>
        /// <param name="interactionCard">
        /// The interaction card where the file was requested.
        /// </param>
        [LantavoTraceEntryExit]
        private void HandleExtendedFileSizeDetection(LantavoFileInteractionCard interactionCard)
        {
            if (interactionCard == null)
            {
                throw new ArgumentNullException("interactionCard");
            }

            if (!interactionCard.TemplateId.HasValue)
            {
                throw new ArgumentException("The ID of the template must not be null.", "interactionCard");
            }

            if (interactionCard.InteractionCategory != LantavoInteractionCategory.ExtendedFileSizeDetection)
            {
                LantavoTracer.TraceThisCannotHappen(
                    "InteractionCategory is '{0}' instead of '{1}'.",
                    interactionCard.InteractionCategory,
                    LantavoInteractionCategory.ExtendedFileSizeDetection);
                return;
            }

            try
            {
                this._fileDetailManager.StartAsynchronousFileSizeDetection(interactionCard, MailboxManager.GetServerFullPath(interactionCard.FileInfoBasic));
            }
            catch (KeyNotFoundException)
            {
                string serverPath = MailboxManager.GetServerFullPath(interactionCard.FileInfoBasic);

                this._fileDetailManager.StartAsynchronousErrorFileSizeDetection(interactionCard, serverPath);
            }
        }
        #endregion

        #region PrinterPackage
        /// <summary>
        /// This is called if a client raised a file request with category <see cref="LantavoInteractionCategory.PrinterPackage"/>.
        /// </summary>
        /// <param name="interactionCard">
        /// The interaction card where the file was requested.
        /// </param>
        [LantavoTraceEntryExit]
        private void HandlePrinterPackage(LantavoFileInteractionCard interactionCard)
        {
            if (interactionCard == null)
            {
                throw new ArgumentNullException("interactionCard");
            }

            // A file name is needed to request the download, so the request is rejected before any
            // task is started.
            if (string.IsNullOrEmpty(this.MailboxManager.GetFileName(interactionCard.FileInfoBasic)))
            {
                throw new ArgumentException("The basic file information must contain a file name.", "interactionCard");
            }

            if (interactionCard.InteractionCategory != LantavoInteractionCategory.PrinterPackage)
            {
                LantavoTracer.TraceThisCannotHappen(
                    "InteractionCategory is '{0}' instead of '{1}'.",
                    interactionCard.InteractionCategory,
                    LantavoInteractionCategory.PrinterPackage);
                return;
            }

            // This file is not stored in LantavoIcd as this is unnecessary.
            // TaskSchedulerInverter is unnecessary as the call is really another task.
#pragma warning disable 4014
            Task.Run(() =>
            {
                // Download the printer package and pass the download to the file management component.
                string tempFileName = Path.Combine(LantavoNewTools.GetTempPath(), string.Format(CultureInfo.InvariantCulture, "printer {0}.zip", Guid.NewGuid()));

                this.RequestDownload(interactionCard, tempFileName);
            }).WaitNot("HandlePrinterPackage");
#pragma warning restore 4014
        }

        /// <summary>
        /// This is called if the mailbox manger finnished downloading a file it was requested to download.
        /// </summary>
        /// <param name="successful">
        /// States whether the file was downloaded successfully or not.
        /// In this class it might happen that no file was requested because the job was cancelled after requesting the file.
        /// </param>
        /// <param name="interactionCard">
        /// The interaction card where the file was requested.
        /// </param>
        /// <param name="filePath">
        /// The path where the file was saved on the computer if the download was successful.
        /// </param>
        [LantavoTraceEntryExit]
        private void FinishPrinterPackage(bool successful, LantavoFileInteractionCard interactionCard, string filePath)
        {
            if (interactionCard == null)
            {
                throw new ArgumentNullException("interactionCard");
            }

            if (interactionCard.InteractionCategory != LantavoInteractionCategory.PrinterPackage)
            {
                LantavoTracer.TraceThisCannotHappen(
                    "InteractionCategory is '{0}' instead of '{1}'.",
                    interactionCard.InteractionCategory,
                    LantavoInteractionCategory.PrinterPackage);
                return;
            }

            // On a failed download nothing is added and nothing is deleted here; the printer
            // package file is left to the target manager when the download succeeds.
            if (successful)
            {
                this._targetManager.AddPrinterPackage(filePath, interactionCard.CustomId, interactionCard.ClientId);
            }
        }
        #endregion

        #region UpdatePackage
        /// <summary>
        /// This is called if a client raised a file request with category <see cref="LantavoInteractionCategory.UpdatePackage"/>.
        /// </summary>
        /// <param name="interactionCard">
        /// The interaction card where the file was requested.
        /// </param>
        [LantavoTraceEntryExit]
        private void HandleUpdatePackage(LantavoFileInteractionCard interactionCard)
        {
            if (interactionCard == null)
            {
                throw new ArgumentNullException("interactionCard");
            }

            string sourceName = this.MailboxManager.GetFileName(interactionCard.FileInfoBasic);
            if (string.IsNullOrEmpty(sourceName))
            {
                throw new ArgumentException(
                    "The basic file information must contain a file name.",
                    "interactionCard");
            }

            if (interactionCard.InteractionCategory != LantavoInteractionCategory.UpdatePackage)
            {
                LantavoTracer.TraceThisCannotHappen(
                    "InteractionCategory is '{0}' instead of '{1}'.",
                    interactionCard.InteractionCategory,
                    LantavoInteractionCategory.UpdatePackage);
                return;
            }

            // This file is not stored in LantavoIcd as this is unnecessary.
            // TaskSchedulerInverter is unnecessary as the call is really another task.
#pragma warning disable 4014
            Task.Run(() =>
                {
                    // Download the update package and pass the download to the file management component.
                    string tempFileName = Path.Combine(LantavoNewTools.GetTempPath(), Path.GetFileName(sourceName)); // do not use "sourceName" as parameter for string.Format, because of potential "special characters" inside the filename

                    this.RequestDownload(interactionCard, tempFileName);
                }).WaitNot("HandleUpdatePackage");
#pragma warning restore 4014
        }

        /// <summary>
        /// This is called if the mailbox manger finnished downloading a file with category <see cref="LantavoInteractionCategory.UpdatePackage"/>.
        /// </summary>
        /// <param name="successful">
        /// States whether the file was downloaded successfully or not.
        /// In this class it might happen that no file was requested because the job was cancelled after requesting the file.
        /// </param>
        /// <param name="interactionCard">
        /// The interaction card where the file was requested.
        /// </param>
        /// <param name="filePath">
        /// The path where the file was saved on the computer if the download was successful.
        /// </param>
        [LantavoTraceEntryExit]
        private void FinishUpdatePackage(bool successful, LantavoFileInteractionCard interactionCard, string filePath)
        {
            if (interactionCard == null)
            {
                throw new ArgumentNullException("interactionCard");
            }

            // The category and custom id checks sit inside the try so that the finally block still
            // cleans up the downloaded file when they return early.
            try
            {
                if (interactionCard.InteractionCategory != LantavoInteractionCategory.UpdatePackage)
                {
                    LantavoTracer.TraceThisCannotHappen(
                        "InteractionCategory is '{0}' instead of '{1}'.",
                        interactionCard.InteractionCategory,
                        LantavoInteractionCategory.UpdatePackage);
                    return;
                }

                // The custom id is needed for the verification call below; without it the download
                // is dropped, and the finally block still deletes the file.
                if (!interactionCard.CustomId.HasValue)
                {
                    LantavoTracer.TraceThisCannotHappen("Interaction has no custom id");
                    return;
                }

                if (successful)
                {
                    string dateiNameOhneEndung = System.IO.Path.GetFileNameWithoutExtension(filePath);
                    string dateiEndung = System.IO.Path.GetExtension(filePath);

                    string filePathNew = string.Empty;

                    string sufix = string.Empty;

                    int value = 0;
                    // Picks the first free name in the update folder: the plain name is tried
                    // first, then the five-digit counter is inserted before the extension. For
                    // "setup.exe" the tries are "setup.exe", "setup00001.exe", "setup00002.exe"
                    // and so on, so an earlier update with the same name is never overwritten.
                    do
                    {
                        filePathNew = this._softwareUpdateManager.CombinePathWithFileName(dateiNameOhneEndung + sufix + dateiEndung);

                        value++;
                        // The suffix is computed after the path is built, so the first pass always
                        // uses the empty suffix and the counter starts at one on the second pass.
                        sufix = string.Format(CultureInfo.InvariantCulture, "{0:00000}", value);
                    }
                    while (File.Exists(filePathNew));

                    try
                    {
                        // The move comes before handing the file on, so the update manager only
                        // ever receives the path in its own folder, never the temporary download
                        // path.
                        File.Move(filePath, filePathNew);

                        this._softwareUpdateManager.ReceivedUpdateForVerification(interactionCard.CustomId.Value, interactionCard.ClientId, filePathNew);
                    }
                    catch (IOException)
                    {
                        LantavoTracer.TraceError("Could not move update package from {0} to {1}.", filePath, filePathNew);
                    }
                }
            }
            finally
            {
                // Runs on every exit path, including the early returns, so the temporary download
                // is removed whether or not it was moved. After a successful move the source no
                // longer exists and the check skips the delete.
                try
                {
                    if (File.Exists(filePath))
                    {
                        File.Delete(filePath);
                    }
                }
                catch (IOException ioEx)
                {
                    LantavoTracer.TraceExceptionMessageAndType(ioEx, "Error deleting file {0}", filePath);
                }
                catch (UnauthorizedAccessException uaEx)
                {
                    LantavoTracer.TraceExceptionMessageAndType(uaEx, "Error deleting file {0}", filePath);
                }
            }
        }
        #endregion

        #region MediaPackage
        /// <summary>
        /// This is called if a client raised a file request with category <see cref="LantavoInteractionCategory.MediaPackage"/>.
        /// </summary>
        /// <param name="interactionCard">
        /// The interaction card where the file was requested.
        /// </param>
        [LantavoTraceEntryExit]
        private void HandleMediaPackage(LantavoFileInteractionCard interactionCard)
        {
            if (interactionCard == null)
            {
                throw new ArgumentNullException("interactionCard");
            }

            string sourceName = this.MailboxManager.GetFileName(interactionCard.FileInfoBasic);
            if (string.IsNullOrEmpty(sourceName))
            {
                throw new ArgumentException(
                    "The basic file information must contain a file name.",
                    "interactionCard");
            }

            if (interactionCard.InteractionCategory != LantavoInteractionCategory.MediaPackage)
            {
                LantavoTracer.TraceThisCannotHappen(
                    "InteractionCategory is '{0}' instead of '{1}'.",
                    interactionCard.InteractionCategory,
                    LantavoInteractionCategory.MediaPackage);
                return;
            }

            // The path is built before the task starts, so the task only captures the finished
            // string. Two media packages with the same file name share this temporary path.
            string mediaFullPath = Path.Combine(LantavoNewTools.GetTempPath(), Path.GetFileName(sourceName));

            // This file is not stored in LantavoIcd as this is unnecessary.
            // TaskSchedulerInverter is unnecessary as the call is really another task.
#pragma warning disable 4014
            Task.Run(() =>
            {
                // Download the media package and pass the download to the file management component.
                this.RequestDownload(interactionCard, mediaFullPath);
            }).WaitNot("HandleMediaPackage");
#pragma warning restore 4014
        }

        /// <summary>
        /// This is called if the mailbox manger finnished downloading a file it was requested to download.
        /// </summary>
        /// <param name="successful">
        /// States whether the file was downloaded successfully or not.
        /// In this class it might happen that no file was requested because the job was cancelled after requesting the file.
        /// </param>
        /// <param name="interactionCard">
        /// The interaction card where the file was requested.
        /// </param>
        /// <param name="filePath">
        /// The path where the file was saved on the computer if the download was successful.
        /// </param>
        [LantavoTraceEntryExit]
        private void FinishMediaPackage(bool successful, LantavoFileInteractionCard interactionCard, string filePath)
        {
            if (interactionCard == null)
            {
                throw new ArgumentNullException("interactionCard");
            }

            try
            {
                if (interactionCard.InteractionCategory != LantavoInteractionCategory.MediaPackage)
                {
                    LantavoTracer.TraceThisCannotHappen(
                        "InteractionCategory is '{0}' instead of '{1}'.",
                        interactionCard.InteractionCategory,
                        LantavoInteractionCategory.MediaPackage);
                    return;
                }

                if (successful)
                {
                    long printerId;

                    if (interactionCard.CustomId.HasValue)
                    {
                        // The printer id is read from the second half of the Guid split into two
                        // longs; the first half is expected to be zero and is only warned about,
                        // not rejected.
                        printerId = interactionCard.CustomId.Value.GuidToLongs().Item2;

                        if (interactionCard.CustomId.Value.GuidToLongs().Item1 != 0)
                        {
                            LantavoTracer.TraceWarning(
                                "Unexpected CustomId ({0} -> {1} should be 0, {2})",
                                interactionCard.CustomId.Value,
                                interactionCard.CustomId.Value.GuidToLongs().Item1,
                                interactionCard.CustomId.Value.GuidToLongs().Item2);
                        }
                    }
                    else
                    {
                        // Without a custom id the package is still added, with printer id zero.
                        printerId = 0;
                    }

                    LantavoTracer.TraceInfo("Media package successfully received ({0}) for printer with Id={1}.", filePath, printerId);

                    this._mediaManager.AddMediaPackage(filePath, printerId);
                }
                else
                {
                    LantavoTracer.TraceInfo("Media package wasn't received successfully ({0}).", filePath);
                }
            }
            finally
            {
                // As with update packages, the temporary media file is deleted after the media
                // manager has been called or the download failed, so the media manager has to be
                // done with the file when AddMediaPackage returns.
                try
                {
                    if (File.Exists(filePath))
                    {
                        File.Delete(filePath);
                    }
                }
                catch (IOException ioEx)
                {
                    LantavoTracer.TraceExceptionMessageAndType(ioEx, "Error deleting file {0}", filePath);
                }
                catch (UnauthorizedAccessException uaEx)
                {
                    LantavoTracer.TraceExceptionMessageAndType(uaEx, "Error deleting file {0}", filePath);
                }
            }
        }
        #endregion
    }
}
