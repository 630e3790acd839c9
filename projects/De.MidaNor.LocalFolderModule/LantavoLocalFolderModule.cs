using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using De.DorraRo;
using De.DorraRo.FileSystem;
using De.DorraRo.Model;

namespace De.MidaNor
{
	/// <summary>
	/// A mailbox on a folder of the server: a system mailbox uses the folder of its name below the mailbox
	/// directory, a user mailbox the folder of its id. Paths of its objects are full paths of the server.
	/// </summary>
	public class LantavoLocalFolderModule : ILantavoServerMailboxModule
	{
		#region Fields

		/// <summary> The folder of the mailbox. </summary>
		private readonly string _folder;

		/// <summary> Temporary files handed out for uploads; removed once their upload has ended. </summary>
		private readonly ConcurrentDictionary<string, bool> _temporaryFiles =
			new ConcurrentDictionary<string, bool>(StringComparer.Ordinal);

		#endregion Fields

		#region Constructor

		/// <summary>
		/// Initializes a new instance of the <see cref="LantavoLocalFolderModule"/> class.
		/// </summary>
		/// <param name="mailboxInfo">The mailbox.</param>
		/// <param name="rootPath">The mailbox directory of the server.</param>
		public LantavoLocalFolderModule(MidaNorInfo mailboxInfo, string rootPath)
		{
			if (mailboxInfo == null)
			{
				throw new ArgumentNullException("mailboxInfo");
			}

			if (string.IsNullOrEmpty(rootPath))
			{
				throw new ArgumentNullException("rootPath");
			}

			MailboxInfo = mailboxInfo;
			_folder = Path.GetFullPath(Path.Combine(rootPath, mailboxInfo.TagType == LantavoTagType.Preset
				? mailboxInfo.DisplayName
				: mailboxInfo.Id.ToString(CultureInfo.InvariantCulture)));
		}

		#endregion Constructor

		#region ILantavoServerMailboxModule Members

		/// <summary> Raised when a download has ended. </summary>
		public event EventHandler<LantavoDownloadFinishedEventArgs> DownloadFinished;

		/// <summary> Raised when an upload has ended. </summary>
		public event EventHandler<LantavoUploadFinishedEventArgs> UploadFinished;

		/// <summary> The mailbox. </summary>
		public MidaNorInfo MailboxInfo { get; private set; }

		/// <summary> Whether files are overwritten before they are deleted. </summary>
		public bool UseSecureFileShredding { get; set; }

		/// <summary> Creates the folder of the mailbox. </summary>
		public void Initialize()
		{
			Directory.CreateDirectory(_folder);
		}

		/// <summary> The folder of the mailbox. </summary>
		public MidaNorObject GetRoot(Guid clientId)
		{
			return CreateObject(new DirectoryInfo(_folder));
		}

		/// <summary> The folder that holds the object; the root is its own parent. </summary>
		public Tuple<MidaNorObject, Uri, MidaNorException> GetParent(ILantavoFileInfoBasic sourceFileInfoBasic, Guid requestId)
		{
			var path = GetPathInMailbox(sourceFileInfoBasic);
			if (path == null)
			{
				return Tuple.Create<MidaNorObject, Uri, MidaNorException>(null, null, CreatePathNotFound(sourceFileInfoBasic));
			}

			var parent = IsRoot(path) ? path : Path.GetDirectoryName(path);
			return Tuple.Create<MidaNorObject, Uri, MidaNorException>(CreateObject(new DirectoryInfo(parent)), null, null);
		}

		/// <summary> The folders, then the files of a folder of the mailbox. </summary>
		public Tuple<IEnumerable<MidaNorObject>, Uri, MidaNorException> GetChildren(ILantavoFileInfoBasic sourceFileInfoBasic, Guid requestId)
		{
			var path = GetPathInMailbox(sourceFileInfoBasic);
			if (path == null || !Directory.Exists(path))
			{
				return Tuple.Create<IEnumerable<MidaNorObject>, Uri, MidaNorException>(null, null, CreatePathNotFound(sourceFileInfoBasic));
			}

			var directory = new DirectoryInfo(path);
			var children = directory.GetDirectories().OrderBy(x => x.Name, StringComparer.OrdinalIgnoreCase).Select(x => CreateObject(x))
				.Concat(directory.GetFiles().OrderBy(x => x.Name, StringComparer.OrdinalIgnoreCase).Select(x => CreateObject(x)))
				.ToList();
			return Tuple.Create<IEnumerable<MidaNorObject>, Uri, MidaNorException>(children, null, null);
		}

		/// <summary> A folder needs no sign-in: the stored user name and password stay. </summary>
		public Tuple<bool, string, string> FinishAuthentication(Guid requestId, string authorizationCode, bool canceled)
		{
			return Tuple.Create(!canceled, MailboxInfo.UserName, MailboxInfo.Password);
		}

		/// <summary>
		/// The file is on the server already; it is copied to the target of the request if one is given.
		/// </summary>
		public void DownloadFile(MidaNorRequest mailboxRequest, Guid? interactionId, Action<bool> callbackProcessTransferNeeded)
		{
			var successful = false;
			try
			{
				var source = GetPathInMailbox(mailboxRequest.SourceMailboxObject);
				successful = source != null && File.Exists(source);
				if (successful && mailboxRequest.TargetMailboxObject != null &&
					!string.IsNullOrEmpty(mailboxRequest.TargetMailboxObject.FullPath))
				{
					File.Copy(source, mailboxRequest.TargetMailboxObject.FullPath, true);
				}
			}
			catch (IOException exception)
			{
				LantavoTracer.TraceExceptionMessageAndType(exception);
				successful = false;
			}
			catch (UnauthorizedAccessException exception)
			{
				LantavoTracer.TraceExceptionMessageAndType(exception);
				successful = false;
			}

			if (callbackProcessTransferNeeded != null)
			{
				callbackProcessTransferNeeded(false);
			}

			var handler = DownloadFinished;
			if (handler != null)
			{
				handler(this, new LantavoDownloadFinishedEventArgs(mailboxRequest, successful));
			}
		}

		/// <summary>
		/// Copies the source file of the request to its target in this mailbox; a temporary file handed out by
		/// <see cref="PrepareFileUpload"/> is removed afterwards.
		/// </summary>
		public void UploadFile(MidaNorRequest mailboxRequest)
		{
			var successful = false;
			var source = mailboxRequest.SourceMailboxObject.FullPath;
			try
			{
				var target = GetPathInMailbox(mailboxRequest.TargetMailboxObject);
				if (target != null && MailboxInfo.CanBeWritten)
				{
					Directory.CreateDirectory(Path.GetDirectoryName(target));
					File.Copy(source, target, true);
					successful = true;
				}
				else
				{
					LantavoTracer.TraceError("Mailbox '{0}' can't take the file '{1}'.", MailboxInfo.DisplayName,
						mailboxRequest.TargetMailboxObject.FullPath);
				}
			}
			catch (IOException exception)
			{
				LantavoTracer.TraceExceptionMessageAndType(exception);
			}
			catch (UnauthorizedAccessException exception)
			{
				LantavoTracer.TraceExceptionMessageAndType(exception);
			}
			finally
			{
				bool unused;
				if (source != null && _temporaryFiles.TryRemove(source, out unused))
				{
					DeleteFile(new FileInfo(source));
				}
			}

			var handler = UploadFinished;
			if (handler != null)
			{
				handler(this, new LantavoUploadFinishedEventArgs(mailboxRequest, successful));
			}
		}

		/// <summary> Whether the folder of the mailbox is there. </summary>
		public Tuple<bool, Uri, MidaNorException> TestConnection(MidaNorRequest request)
		{
			return Directory.Exists(_folder)
				? Tuple.Create<bool, Uri, MidaNorException>(true, null, null)
				: Tuple.Create<bool, Uri, MidaNorException>(false, null,
					new MidaNorException(MidaNorExceptionType.PathNotFound, _folder, MailboxInfo.Id));
		}

		/// <summary>
		/// Whether the file of the test path object is there; if so, the first free name the naming schema gives.
		/// </summary>
		public Tuple<bool, string, Uri, MidaNorException, string, string, int> TestPath(MidaNorRequest request)
		{
			var testPath = request.TestPathObject;
			var folder = GetFolder(testPath.FileDestinationFolder);
			if (folder == null)
			{
				return Tuple.Create<bool, string, Uri, MidaNorException, string, string, int>(false, string.Empty, null,
					new MidaNorException(MidaNorExceptionType.PathNotFound, testPath.FileDestinationFolder, MailboxInfo.Id),
					string.Empty, string.Empty, 0);
			}

			var counter = MailboxInfo.NamingSchemaCounter;
			var fileName = testPath.FileName;
			if (!File.Exists(Path.Combine(folder, fileName + "." + testPath.OutputFileTypeExtension)))
			{
				return Tuple.Create<bool, string, Uri, MidaNorException, string, string, int>(false, folder, null, null,
					string.Empty, fileName, counter);
			}

			var namingSchema = MidaNorInfo.CheckOrCreateValidNamingSchema(testPath.NamingSchema);
			if (!string.Equals(namingSchema, testPath.NamingSchema, StringComparison.Ordinal))
			{
				counter = 1;
			}

			do
			{
				var expanded = MidaNorInfo.ExpandNamingSchema(namingSchema, counter++);
				fileName = expanded.Item1;
				if (!string.IsNullOrEmpty(expanded.Item2))
				{
					namingSchema = expanded.Item2;
				}
			}
			while (File.Exists(Path.Combine(folder, fileName + "." + testPath.OutputFileTypeExtension)));

			return Tuple.Create<bool, string, Uri, MidaNorException, string, string, int>(true, folder, null, null,
				namingSchema, fileName, counter - 1);
		}

		/// <summary>
		/// The path the file gets in the mailbox (numbered if asked to and the name is taken) and a temporary
		/// file it is written to first.
		/// </summary>
		public MidaNorUploadHelper PrepareFileUpload(string fileDestinationFolder, string fileName, string outputFileTypeExtension, bool doIncrementFileName)
		{
			var folder = GetFolder(fileDestinationFolder);
			if (folder == null)
			{
				throw new ArgumentException("The folder is not in the mailbox.", "fileDestinationFolder");
			}

			var extension = string.IsNullOrEmpty(outputFileTypeExtension) ? string.Empty : "." + outputFileTypeExtension;
			var fileNameWithExtension = fileName + extension;
			for (var i = 1; doIncrementFileName && File.Exists(Path.Combine(folder, fileNameWithExtension)); i++)
			{
				fileNameWithExtension = string.Format(CultureInfo.InvariantCulture, "{0} ({1}){2}", fileName, i, extension);
			}

			var temporaryFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + extension);
			_temporaryFiles[temporaryFile] = true;

			return new MidaNorUploadHelper
			{
				FinalMailboxId = MailboxInfo.Id,
				FinalFullFilePath = Path.Combine(folder, fileNameWithExtension),
				FinalFileNameWithExtension = fileNameWithExtension,
				TemporaryFilePathNeeded = true,
				TemporaryFullFilePath = temporaryFile
			};
		}

		/// <summary> The path of the object on the server, or <c>null</c> if it is not in the mailbox. </summary>
		public string GetServerFullPath(ILantavoFileInfoBasic sourceFileInfoBasic)
		{
			return GetPathInMailbox(sourceFileInfoBasic);
		}

		/// <summary> Deletes the content of the mailbox. </summary>
		public void EmptyMailbox()
		{
			var directory = new DirectoryInfo(_folder);
			if (!directory.Exists)
			{
				return;
			}

			foreach (var file in directory.GetFiles("*", SearchOption.AllDirectories))
			{
				DeleteFile(file);
			}

			foreach (var subDirectory in directory.GetDirectories())
			{
				subDirectory.Delete(true);
			}
		}

		/// <summary> Deletes the mailbox with its folder. </summary>
		public void DeleteMailbox()
		{
			EmptyMailbox();
			if (Directory.Exists(_folder))
			{
				Directory.Delete(_folder, true);
			}
		}

		/// <summary> Puts the content of the mailbox into a zip archive. </summary>
		public bool ZipMailbox(string destinationArchiveName)
		{
			try
			{
				File.Delete(destinationArchiveName);
				ZipFile.CreateFromDirectory(_folder, destinationArchiveName);
				return true;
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

		#endregion ILantavoServerMailboxModule Members

		#region Private Methods

		/// <summary> The full path of the object if it is in this mailbox, else <c>null</c>. </summary>
		private string GetPathInMailbox(ILantavoFileInfoBasic fileInfoBasic)
		{
			if (fileInfoBasic == null || string.IsNullOrEmpty(fileInfoBasic.FullPath))
			{
				return _folder;
			}

			var path = Path.GetFullPath(Path.IsPathRooted(fileInfoBasic.FullPath)
				? fileInfoBasic.FullPath
				: Path.Combine(_folder, fileInfoBasic.FullPath));
			return IsRoot(path) || path.StartsWith(_folder + Path.DirectorySeparatorChar, StringComparison.Ordinal) ? path : null;
		}

		/// <summary> The folder of the mailbox a destination folder names (the root if none), or <c>null</c>. </summary>
		private string GetFolder(string fileDestinationFolder)
		{
			var folder = GetPathInMailbox(string.IsNullOrEmpty(fileDestinationFolder) ? null : new LantavoFileInfoBasic(MailboxInfo.Id, fileDestinationFolder));
			return folder != null && Directory.Exists(folder) ? folder : null;
		}

		private bool IsRoot(string path)
		{
			return string.Equals(path.TrimEnd(Path.DirectorySeparatorChar), _folder, StringComparison.Ordinal);
		}

		private MidaNorObject CreateObject(FileSystemInfo info)
		{
			var isRoot = IsRoot(info.FullName);
			var relativePath = isRoot ? string.Empty : info.FullName.Substring(_folder.Length);
			var file = info as FileInfo;
			return new MidaNorObject(MailboxInfo.Id, info.FullName, file != null ? file.Length : 0,
				isRoot ? MailboxInfo.DisplayName : info.Name, file != null, isRoot, info.LastWriteTime,
				MailboxInfo.DisplayName + relativePath);
		}

		private MidaNorException CreatePathNotFound(ILantavoFileInfoBasic fileInfoBasic)
		{
			return new MidaNorException(MidaNorExceptionType.PathNotFound, fileInfoBasic.FullPath, MailboxInfo.Id);
		}

		/// <summary> Deletes a file; with secure shredding its content is overwritten first. </summary>
		private void DeleteFile(FileInfo file)
		{
			if (!file.Exists)
			{
				return;
			}

			if (UseSecureFileShredding)
			{
				using (var stream = file.OpenWrite())
				{
					var zeros = new byte[64 * 1024];
					for (long written = 0; written < file.Length; written += zeros.Length)
					{
						stream.Write(zeros, 0, (int)Math.Min(zeros.Length, file.Length - written));
					}
				}
			}

			file.Delete();
		}

		#endregion Private Methods
	}
}
