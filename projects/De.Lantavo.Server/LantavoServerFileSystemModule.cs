namespace De.Lantavo.Server
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using De.DorraRo;
    using De.DorraRo.FileSystem;

    /// <summary>
    /// The server's own file system as a mailbox ("Local File System"): plain server paths belong to it. Files
    /// are read where they are and written to the path asked for; the file system is never emptied or zipped.
    /// </summary>
    public class LantavoServerFileSystemModule : ILantavoServerMailboxModule
    {
        #region Fields

        /// <summary> The folder browsing starts at. </summary>
        private readonly string _rootPath;

        /// <summary> The file transfer manager. </summary>
        private readonly ILantavoFileTransferManager _fileTransferManager;

        #endregion Fields

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="LantavoServerFileSystemModule"/> class.
        /// </summary>
        /// <param name="mailboxInfo">The mailbox.</param>
        /// <param name="rootPath">The folder browsing starts at; <c>null</c> for the root of the file system.</param>
        /// <param name="fileTransferManager">The file transfer manager.</param>
        public LantavoServerFileSystemModule(MidaNorInfo mailboxInfo, string rootPath, ILantavoFileTransferManager fileTransferManager)
        {
            if (mailboxInfo == null)
            {
                throw new ArgumentNullException("mailboxInfo");
            }

            this.MailboxInfo = mailboxInfo;
            this._rootPath = rootPath ?? Path.GetPathRoot(AppDomain.CurrentDomain.BaseDirectory);
            this._fileTransferManager = fileTransferManager;
        }

        #endregion Constructor

        #region ILantavoServerMailboxModule Members

        public event EventHandler<LantavoDownloadFinishedEventArgs> DownloadFinished;

        public event EventHandler<LantavoUploadFinishedEventArgs> UploadFinished;

        public MidaNorInfo MailboxInfo { get; private set; }

        public bool UseSecureFileShredding { get; set; }

        public void Initialize()
        {
        }

        public MidaNorObject GetRoot(Guid clientId)
        {
            return this.CreateObject(new DirectoryInfo(this._rootPath));
        }

        public Tuple<MidaNorObject, Uri, MidaNorException> GetParent(ILantavoFileInfoBasic sourceFileInfoBasic, Guid requestId)
        {
            var parent = Directory.GetParent(sourceFileInfoBasic.FullPath);
            return Tuple.Create<MidaNorObject, Uri, MidaNorException>(
                this.CreateObject(parent ?? new DirectoryInfo(sourceFileInfoBasic.FullPath)), null, null);
        }

        public Tuple<IEnumerable<MidaNorObject>, Uri, MidaNorException> GetChildren(ILantavoFileInfoBasic sourceFileInfoBasic, Guid requestId)
        {
            var directory = new DirectoryInfo(sourceFileInfoBasic.FullPath);
            if (!directory.Exists)
            {
                return Tuple.Create<IEnumerable<MidaNorObject>, Uri, MidaNorException>(null, null,
                    new MidaNorException(MidaNorExceptionType.PathNotFound, sourceFileInfoBasic.FullPath, this.MailboxInfo.Id));
            }

            var children = directory.GetDirectories().Select(x => this.CreateObject(x))
                .Concat(directory.GetFiles().Select(x => this.CreateObject(x))).ToList();
            return Tuple.Create<IEnumerable<MidaNorObject>, Uri, MidaNorException>(children, null, null);
        }

        public Tuple<bool, string, string> FinishAuthentication(Guid requestId, string authorizationCode, bool canceled)
        {
            return Tuple.Create(!canceled, this.MailboxInfo.UserName, this.MailboxInfo.Password);
        }

        /// <summary>
        /// A file of the server is copied to the target of the request; a client's file (not on the server) is sent by
        /// the client through its file interaction into the target, and the download ends when it is saved.
        /// </summary>
        public void DownloadFile(MidaNorRequest mailboxRequest, Guid? interactionId, Action<bool> callbackProcessTransferNeeded)
        {
            if (!File.Exists(mailboxRequest.SourceMailboxObject.FullPath) && interactionId.HasValue && this._fileTransferManager != null)
            {
                this._fileTransferManager.HandleInitiateSaveFile(interactionId.Value, null, mailboxRequest.TargetMailboxObject.FullPath,
                    mailboxRequest.SourceMailboxObject.Size,
                    saved => this.DownloadFinished?.Invoke(this, new LantavoDownloadFinishedEventArgs(mailboxRequest, saved)));
                callbackProcessTransferNeeded?.Invoke(true);
                return;
            }

            var successful = this.CopyFile(mailboxRequest);
            callbackProcessTransferNeeded?.Invoke(false);
            this.DownloadFinished?.Invoke(this, new LantavoDownloadFinishedEventArgs(mailboxRequest, successful));
        }

        /// <summary>
        /// Copies the source file of the request to its target path.
        /// </summary>
        public void UploadFile(MidaNorRequest mailboxRequest)
        {
            var successful = this.CopyFile(mailboxRequest);
            this.UploadFinished?.Invoke(this, new LantavoUploadFinishedEventArgs(mailboxRequest, successful));
        }

        public Tuple<bool, Uri, MidaNorException> TestConnection(MidaNorRequest request)
        {
            return Tuple.Create<bool, Uri, MidaNorException>(Directory.Exists(this._rootPath), null, null);
        }

        /// <summary>
        /// Whether the file of the test path object is there; if so, the first free name the naming schema gives.
        /// </summary>
        public Tuple<bool, string, Uri, MidaNorException, string, string, int> TestPath(MidaNorRequest request)
        {
            var testPath = request.TestPathObject;
            var counter = this.MailboxInfo.NamingSchemaCounter;
            var fileName = testPath.FileName;
            Func<string, bool> exists = x => File.Exists(Path.Combine(testPath.FileDestinationFolder, x + "." + testPath.OutputFileTypeExtension));
            if (!exists(fileName))
            {
                return Tuple.Create<bool, string, Uri, MidaNorException, string, string, int>(false, testPath.FileDestinationFolder, null, null, string.Empty, fileName, counter);
            }

            var namingSchema = MidaNorInfo.CheckOrCreateValidNamingSchema(testPath.NamingSchema);
            counter = string.Equals(namingSchema, testPath.NamingSchema, StringComparison.Ordinal) ? counter : 1;
            do
            {
                var expanded = MidaNorInfo.ExpandNamingSchema(namingSchema, counter++);
                fileName = expanded.Item1;
                namingSchema = string.IsNullOrEmpty(expanded.Item2) ? namingSchema : expanded.Item2;
            }
            while (exists(fileName));

            return Tuple.Create<bool, string, Uri, MidaNorException, string, string, int>(true, testPath.FileDestinationFolder, null, null, namingSchema, fileName, counter - 1);
        }

        /// <summary>
        /// The path the file gets (numbered if asked to and the name is taken) and a temporary file it is written to first.
        /// </summary>
        public MidaNorUploadHelper PrepareFileUpload(string fileDestinationFolder, string fileName, string outputFileTypeExtension, bool doIncrementFileName)
        {
            var extension = string.IsNullOrEmpty(outputFileTypeExtension) ? string.Empty : "." + outputFileTypeExtension;
            var fileNameWithExtension = fileName + extension;
            for (var i = 1; doIncrementFileName && File.Exists(Path.Combine(fileDestinationFolder, fileNameWithExtension)); i++)
            {
                fileNameWithExtension = string.Format(CultureInfo.InvariantCulture, "{0} ({1}){2}", fileName, i, extension);
            }

            return new MidaNorUploadHelper
            {
                FinalMailboxId = this.MailboxInfo.Id,
                FinalFullFilePath = Path.Combine(fileDestinationFolder, fileNameWithExtension),
                FinalFileNameWithExtension = fileNameWithExtension,
                TemporaryFilePathNeeded = true,
                TemporaryFullFilePath = LantavoNewTools.GetTempFileName(outputFileTypeExtension)
            };
        }

        public string GetServerFullPath(ILantavoFileInfoBasic sourceFileInfoBasic)
        {
            return sourceFileInfoBasic.FullPath;
        }

        /// <summary> The server's file system is never emptied. </summary>
        public void EmptyMailbox()
        {
            LantavoTracer.TraceWarning("The local file system of the server can't be emptied.");
        }

        /// <summary> The server's file system is never deleted. </summary>
        public void DeleteMailbox()
        {
            LantavoTracer.TraceWarning("The local file system of the server can't be deleted.");
        }

        /// <summary> The server's file system is never zipped. </summary>
        public bool ZipMailbox(string destinationArchiveName)
        {
            return false;
        }

        #endregion ILantavoServerMailboxModule Members

        #region Private Methods

        private bool CopyFile(MidaNorRequest mailboxRequest)
        {
            try
            {
                var source = mailboxRequest.SourceMailboxObject.FullPath;
                var target = mailboxRequest.TargetMailboxObject != null ? mailboxRequest.TargetMailboxObject.FullPath : null;
                if (!string.IsNullOrEmpty(target) && !string.Equals(source, target, StringComparison.Ordinal))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    File.Copy(source, target, true);
                }

                return File.Exists(target ?? source);
            }
            catch (IOException exception)
            {
                LantavoTracer.TraceExceptionMessageAndType(exception);
            }
            catch (UnauthorizedAccessException exception)
            {
                LantavoTracer.TraceExceptionMessageAndType(exception);
            }

            return false;
        }

        private MidaNorObject CreateObject(FileSystemInfo info)
        {
            var file = info as FileInfo;
            var isRoot = string.Equals(info.FullName.TrimEnd(Path.DirectorySeparatorChar), this._rootPath.TrimEnd(Path.DirectorySeparatorChar), StringComparison.Ordinal);
            return new MidaNorObject(this.MailboxInfo.Id, info.FullName, file != null ? file.Length : 0,
                isRoot ? this.MailboxInfo.DisplayName : info.Name, file != null, isRoot, info.LastWriteTime, info.FullName);
        }

        #endregion Private Methods
    }
}
