using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using De.Lantavo.Client.Common.Controllers;
using De.DorraRo;
using De.DorraRo.Exceptions;
using De.DorraRo.FileSystem;
using De.Lantavo.Exceptions;

namespace De.Lantavo.Client.Common
{
  /// <summary>
  /// Decides whether a result file has to be transferred or can be handed over from a local path.
  /// Finished downloads are routed to the acceptor registered for the interaction category.
  /// </summary>
  public class LantavoClientDownloadManager
  {
    private readonly Dictionary<LantavoInteractionCategory, ILantavoDownloadAcceptor> _downloadAcceptors;

    /// <summary>
    /// The connection controller
    /// </summary>
    private readonly ILantavoConnectionController _connectionController;

    /// <summary>
    /// The filesystem controller
    /// </summary>
    private readonly ILantavoFileSystemFactory _fileSystemFactory;

    /// <summary>
    /// Initializes a new instance of the <see cref="LantavoClientDownloadManager" /> class.
    /// </summary>
    /// <param name="connectionController">The connection controller.</param>
    /// <param name="fileSystemFactory">The filesystem controller.</param>
    public LantavoClientDownloadManager(ILantavoConnectionController connectionController, ILantavoFileSystemFactory fileSystemFactory)
    {
      if (connectionController == null)
      {
        throw new ArgumentNullException("connectionController");
      }
      if (fileSystemFactory == null)
      {
        throw new ArgumentNullException("fileSystemFactory");
      }

      // deference objects to controllers
      _connectionController = connectionController;
      _fileSystemFactory = fileSystemFactory;

      _downloadAcceptors = new Dictionary<LantavoInteractionCategory, ILantavoDownloadAcceptor>();
    }

    /// <summary>
    /// Registers the download acceptor.
    /// </summary>
    /// <param name="category">Type of the acceptor.</param>
    /// <param name="acceptor">The acceptor.</param>
    public void RegisterDownloadAcceptor(LantavoInteractionCategory category, ILantavoDownloadAcceptor acceptor)
    {
      // Registering again for a category replaces the earlier acceptor. A null acceptor is stored
      // and then acts like none, but without the warning.
      _downloadAcceptors[category] = acceptor;
    }

    /// <summary>
    /// Gets the download path from the registered acceptor.
    /// If non of the acceptor does give a result an warning is
    /// thrown and null will be returned.
    /// </summary>
    /// <param name="interactionId">Id of the interaction.</param>
    /// <param name="customId">The customer Id.</param>
    /// <param name="interactionCategory">The interaction category.</param>
    /// <param name="fileInfoBasic">The source file info basic.</param>
    /// <returns>
    /// The resulting download path or null.
    /// </returns>
    public Tuple<string, bool> AcceptorGetDownloadPath(Guid interactionId, Guid? customId, LantavoInteractionCategory interactionCategory, ILantavoFileInfoBasic fileInfoBasic)
    {
      ILantavoDownloadAcceptor acceptor;

      if (!_downloadAcceptors.TryGetValue(interactionCategory, out acceptor))
      {
        LantavoTracer.TraceWarning("No acceptor for {0} '{1}'.", typeof(LantavoInteractionCategory).Name, interactionCategory);
      }

      // Returns null when no acceptor is registered for the category.
      return acceptor != null ? acceptor.GetDownloadPath(interactionId, customId, interactionCategory, fileInfoBasic) : null;
    }

    /// <summary>
    /// Inform the acceptor that a download has finished
    /// </summary>
    /// <param name="interactionId">Id of the interaction.</param>
    /// <param name="customId">The customer Id.</param>
    /// <param name="interactionCategory">The interaction category.</param>
    /// <param name="canceled">if set to <c>true</c> [canceled].</param>
    /// <param name="finalFilePath">The file path.</param>
    /// <returns></returns>
    public bool AcceptorInformDownloadFinished(Guid interactionId, Guid? customId, LantavoInteractionCategory interactionCategory, bool canceled, string finalFilePath)
    {
      ILantavoDownloadAcceptor acceptor;

      if (!_downloadAcceptors.TryGetValue(interactionCategory, out acceptor))
      {
        LantavoTracer.TraceWarning("No acceptor for {0} '{1}'.", typeof(LantavoInteractionCategory).Name, interactionCategory);
      }

      // Returns false when no acceptor is registered.
      return acceptor != null && acceptor.InformDownloadFinished(interactionId, customId, interactionCategory, canceled, finalFilePath);
    }

    /// <summary>
    /// Returns true only when the file must be transferred, because neither the pool file nor the
    /// source file is accessible. Every other path after the pool-path check informs the acceptor,
    /// at once or when the background copy ends. A null filePoolFilePath returns false without
    /// informing it.
    /// </summary>
    public bool DownloadCommitFileInfo(Guid interactionId, Guid? customId, LantavoInteractionCategory interactionCategory, LantavoFileInfoBasic fileInfoBasic, string filePoolFilePath, bool forceFileUpload)
    {
      if (fileInfoBasic == null)
      {
        throw new ArgumentNullException("fileInfoBasic");
      }
      if (filePoolFilePath != null)
      {
        // filePath is directly in file pool, so nothing to do anymore. The final file will be removed by the file-pool itself.
        var filePoolDirectory = System.IO.Path.GetDirectoryName(filePoolFilePath);

        var isPoolFileFound = IsLocallyAccessible(filePoolFilePath);
        var isLocalTransmissionSetToDisk = IsComplyingWithLocalFileTransmissionMode(filePoolFilePath, filePoolDirectory);

        // forceFileUpload only skips this first shortcut; the source and fingerprint checks below
        // still apply.
        if (isPoolFileFound && isLocalTransmissionSetToDisk && !forceFileUpload)
        {
          var finalPath = filePoolFilePath;
          AcceptorInformDownloadFinished(interactionId, customId, interactionCategory, false, finalPath);
          return false;
        }

        // OverAll the file SHOULD be DOWNLOADED if the file does not exist (because e.g. the client want's to load to old jobs or retriggers the same one)
        // otherwise the decision depends on the local source file and setting!

        bool isSourceFileFoundLocally;
        // AlwaysFileStream never uses the source path, so the source also does not count as found
        // for the copy below.
        if (LocalFileTransmissionMode() == LantavoLocalFileTransmissionMode.AlwaysFileStream)
        {
          isSourceFileFoundLocally = false;
        }
        else
        {
          isSourceFileFoundLocally = IsLocallyAccessible(fileInfoBasic.FullPath);
        }
        var isLocalTransmissionSourceSetToDisk = IsComplyingWithLocalFileTransmissionMode(fileInfoBasic.FullPath, filePoolDirectory);

        if (isSourceFileFoundLocally && isLocalTransmissionSourceSetToDisk)
        {
          var finalPath = fileInfoBasic.FullPath;
          AcceptorInformDownloadFinished(interactionId, customId, interactionCategory, false, finalPath);
          return false;
        }

        // Example: source "C:\scan\a.tif", fingerprint "ABC123" and pool "D:\pool" give
        // "D:\pool\ABC123.TIF".
        var finalFilePoolFilePath = FinalFilePoolFilePath(fileInfoBasic.FullPath, fileInfoBasic.Fingerprint, filePoolDirectory);

        var isFinalPoolFileFound = IsLocallyAccessible(finalFilePoolFilePath);
        var isLocalTransmissionFinalPoolSetToDisk = IsComplyingWithLocalFileTransmissionMode(finalFilePoolFilePath, filePoolDirectory);

        if (isFinalPoolFileFound && isLocalTransmissionFinalPoolSetToDisk)
        {
          var finalPath = finalFilePoolFilePath;
          AcceptorInformDownloadFinished(interactionId, customId, interactionCategory, false, finalPath);
          return false;
        }

        // final file is invalid, lets remove it at all
        var finalFile = _fileSystemFactory.CreateFileInfo(finalFilePoolFilePath);
        // Reaching this line means the fingerprint file is missing or unusable under the current
        // mode, so it is removed.
        finalFile.Delete();

        if (isPoolFileFound || isSourceFileFoundLocally)
        {
          // The pool file is preferred over the source file. The acceptor is told filePoolFilePath
          // once the copy task ends, whether or not the copy succeeded.
          var accesiblePath = isPoolFileFound ? filePoolFilePath : fileInfoBasic.FullPath;
          var finalPath = accesiblePath;

          // file exists but we have to copy it to the final destination, the client can get the file from filePoolFilePath directly. The filepool will remove it later if it was no locally accessible file.
          InitializeFileCopy(filePoolFilePath, accesiblePath, interactionId, customId, interactionCategory);

          // it makes no sense that the client waits for the file copy to be completed so we just return the file path without guaranteed existence of the file
          return false;
        }

        var path = finalFilePoolFilePath;

        // Even forceFileUPload has to upload the file
        return true;
      }

      return false;
    }

    /// <summary>
    /// Gets the value that is defined how local file paths are used or if the file contents is transmitted.
    /// Note: a missing setting or LocalFileTransmissionMode.Invalid is replaced by LocalFileTransmissionMode.Disk.
    /// </summary>
    /// <returns>Never returns LocalFileTransmissionMode.Invalid;</returns>
    private LantavoLocalFileTransmissionMode LocalFileTransmissionMode()
    {
      // A missing connection setting or an Invalid mode falls back to Disk with a warning, so
      // callers never see Invalid.
      var mode = _connectionController.ConnectionSetting?.LocalFileTransmissionMode;

      if (mode == null)
      {
        mode = LantavoLocalFileTransmissionMode.Disk;
        LantavoTracer.TraceWarning("{0} is unknown because the connection settings is null. Using {1} instead.", "LocalFileTransmissionMode", mode);
      }
      else if (mode == LantavoLocalFileTransmissionMode.Invalid)
      {
        mode = LantavoLocalFileTransmissionMode.Disk;
        LantavoTracer.TraceWarning("{0} of the connection settings is {2}. Using {1} instead.", "LocalFileTransmissionMode", mode, LantavoLocalFileTransmissionMode.Invalid);
      }

      return mode.Value;
    }

    /// <summary>
    /// Determines whether [is locally accessible] in the specified file path.
    /// </summary>
    /// <param name="filePath">The file path.</param>
    /// <returns>
    /// True only if the <paramref name="filePath" /> is referring to a accessible local source.
    /// </returns>
    private bool IsLocallyAccessible(string filePath)
    {
      try
      {
        // Only the three exceptions below become false; any other exception propagates.
        return _fileSystemFactory.CreateFileInfo(filePath).Exists;
      }
      // ReSharper disable EmptyGeneralCatchClause because it is deemed to be accessible, expected scenario for a file in pool
      catch (ArgumentNullException)
      {
        // NOP
      }
      catch (LantavoAccessException)
      {
        // NOP
      }
      catch (LantavoPathException)
      {
        // NOP
      }
      // ReSharper enable EmptyGeneralCatchClause because it is deemed to be accessible, expected scenario for a file in pool
      return false;
    }

    /// <summary>
    /// Determines whether file-path or stream to local file transmission mode.
    /// </summary>
    /// <param name="filePath">The file path (can be null).</param>
    /// <param name="filePoolPath">The current file-pool path.</param>
    /// <returns></returns>
    /// <exception cref="System.InvalidOperationException">File-path strategy is invalid</exception>
    private bool IsComplyingWithLocalFileTransmissionMode(string filePath, string filePoolPath)
    {
      if (filePath == null)
      {
        return false;
      }

      // A path under the pool directory complies in every mode.
      if (IsInFilePoolDirectory(filePath, filePoolPath))
      {
        return true;
      }

      switch (LocalFileTransmissionMode())
      {
        case LantavoLocalFileTransmissionMode.FileStream:
        case LantavoLocalFileTransmissionMode.AlwaysFileStream:
          return false;
        case LantavoLocalFileTransmissionMode.Disk:
          // Disk accepts only paths that are not on a removable device.
          return !_fileSystemFactory.IsOnRemovableDevice(filePath);
        default:
          // Reached only by a mode not listed above; LocalFileTransmissionMode() never returns
          // Invalid.
          throw new InvalidOperationException("{0} of the connection settings is unknown.".ExceptionFormat("LocalFileTransmissionMode"));
      }
    }

    private static bool IsInFilePoolDirectory(string filePath, string filePoolPath)
    {
      if (filePath == null)
      {
        return false;
      }
      // Ordinal, case-sensitive prefix test on the raw strings, with no path normalization.
      return filePath.StartsWith(filePoolPath, StringComparison.Ordinal);
    }

    private static string FinalFilePoolFilePath(string originalFilePath, string fileFingerprint, string filePoolPath)
    {
      var extension = System.IO.Path.GetExtension(originalFilePath);
      if (string.IsNullOrEmpty(extension))
      {
        // The extension is upper-cased below, so a file without one ends in ".NONE".
        extension = ".none";
      }

      var fileName = fileFingerprint + extension.ToUpperInvariant();

      return System.IO.Path.Combine(filePoolPath, fileName);
    }

    private void StartCopy(string accessibleFilePath, string filePoolFilePath)
    {
      try
      {
        // With overwrite false an existing target is kept. The listed copy failures are ignored,
        // and the continuation still informs the acceptor.
        _fileSystemFactory.CreateFileInfo(accessibleFilePath).CopyTo(filePoolFilePath, false);
      }
      // ReSharper disable EmptyGeneralCatchClause because the file fingerprint is based on file contents and therefore we ignore in this case the information that the copy has failed.
      catch (ArgumentNullException)
      {
      }
      catch (LantavoAccessException)
      {
      }
      catch (LantavoPathException)
      {
      }
      catch (IOException)
      {
      }
      // ReSharper enable EmptyGeneralCatchClause
    }

    private void InitializeFileCopy(string filePoolFilePath, string accessibleFilePath, Guid transferId, Guid? customId, LantavoInteractionCategory uploadCategory)
    {
      // Fire and forget: the continuation runs whether StartCopy finished or failed, and the
      // caller waits for neither.
      Task.Factory.StartNew(delegate { StartCopy(accessibleFilePath, filePoolFilePath); }).ContinueWith(delegate { return AcceptorInformDownloadFinished(transferId, customId, uploadCategory, false, filePoolFilePath); });
    }
  }
}
