/*
 * Verifies downloaded update packages, installs them and then reboots the machine. The server
 * first calls ServiceCallbackVerifyUpdate. That call opens the zip and reads PackageInfo.xml, then
 * extracts the MSI next to the zip and checks the MSI's SHA-256 hash and a newer version. It
 * stores the package in _availableUpdates and reports the result back through the communication
 * context. ServiceCallbackTriggerUpdate must follow with the same id: it stops the server service,
 * runs the package's maintenance deletes and executables, starts the installer and reboots.
 * RestartRequired is shared state: if it is still set when a log on succeeds, the log-on handler
 * clears it and shuts the system down.
 */
namespace De.Lantavo.Client.Common.Controllers
{
	#region Using Directives

	using System;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.IO;
	using System.IO.Compression;
	using System.Linq;
	using System.Runtime.CompilerServices;
	using System.Security.Cryptography;
	using System.ServiceProcess;
	using System.Threading;
	using System.Threading.Tasks;
	using System.Xml.Serialization;
	using De.Lantavo.Client.Common;
	using De.DorraRo;
	using De.DorraRo.SystemTool;
	using De.Lantavo.Installer;
	using Ninject;

	#endregion

	/// <summary>
	/// The <see cref="LantavoSoftwareUpdateController"/> verifies and installs software updates.
	/// </summary>
	public sealed class LantavoSoftwareUpdateController : LantavoController, ILantavoSoftwareUpdateController
	{
		/// <summary>
		/// Name of the Windows service that is stopped before an update is installed and before a
		/// shutdown.
		/// </summary>
		private const string _serverServiceName = "LantavoServerService";

		private const string _touchClientProcessName = "De.Lantavo.Client.TouchClient";

		private const string _touchClientPath = @"F:\PrintManagementServiceCore\De.Lantavo.Client.TouchClient.exe";

		/// <summary>
		/// Name of the zip entry holding the serialized LantavoPackage; VerifyUpdate treats a
		/// package without this entry as invalid.
		/// </summary>
		private const string _packageInformationFile = "PackageInfo.xml";

		/// <summary>
		/// Milliseconds to wait for the service to reach Stopped, so 90000 gives 90 seconds; on a
		/// timeout WaitForStatus throws, and the callers only trace it.
		/// </summary>
		private const int _serviceControlTimeout = 90000;

		/// <summary>
		/// Exit code of the last maintenance process, written by FileProcess_Exited and read after
		/// the wait in ServiceCallbackTriggerUpdate.
		/// </summary>
		private int _processExitCode = 0;

		#region RestartRequired

		public const string RestartRequiredPropertyName = "RestartRequired";

		private bool _restartRequired;

		/// <summary>
		/// Set to true just before the installer starts and cleared before any reboot;
		/// PropertyChanged is raised only when the value actually changes.
		/// </summary>
		public bool RestartRequired
		{
			get { return _restartRequired; }
			set
			{
				if (_restartRequired != value)
				{
					_restartRequired = value;
					OnPropertyChanged(RestartRequiredPropertyName);
				}
			}
		}

		#endregion

		#region LocalFileStorageDirectory

		public const string LocalFileStorageDirectoryPropertyName = "LocalFileStorageDirectory";

		private string _localFileStorageDirectory;

		/// <summary>
		/// Directory searched for _del.txt during an update; a null value makes Path.Combine throw
		/// there, which is traced and skips only that cleanup step.
		/// </summary>
		public string LocalFileStorageDirectory
		{
			get { return _localFileStorageDirectory; }
			set
			{
				if (_localFileStorageDirectory != value)
				{
					_localFileStorageDirectory = value;
					OnPropertyChanged(LocalFileStorageDirectoryPropertyName);
				}
			}
		}
		#endregion

		#region Constructor

		/// <summary>
		/// Ninject uses this constructor to inject the three dependencies.
		/// </summary>
		[Inject]
		///<summary>
		///Initializes a new instance of the <see cref="LantavoSoftwareUpdateController"/> class
		///</summary>
		///<param name="communicationContext"></param>
		///<param name="changesManager"></param>
		///<param name="connectionController"></param>
		public LantavoSoftwareUpdateController(
			ILantavoCommunicationContext communicationContext,
			ILantavoChangesManager changesManager,
			ILantavoConnectionController connectionController)
			: base(communicationContext, changesManager, connectionController)
		{
			// The event subscription below needs the connection controller, so a null one is
			// rejected here.
			if (connectionController == null)
			{
				throw new ArgumentNullException("connectionController");
			}

			// Register some events and kick off the remote process validation, when required.
			ConnectionController.LogOnSuccessful += ConnectionController_LogOnSuccessful;
			FinalizeConstructor();
		}
		#endregion

		/// <summary>
		/// Restart the system after a successful log on, when a restart is pending.
		/// </summary>
		/// <param name="sender">The sending object.</param>
		/// <param name="e">The arguments for the event.</param>
		private void ConnectionController_LogOnSuccessful(object sender, LantavoLogOnSuccessfulEventArgs e)
		{
			// Runs on every successful log on; exceptions are only traced so this handler never
			// breaks the log-on path.
			try
			{
				if (RestartRequired)
				{
					LantavoTracer.TraceWarning("The monitor detected a pending restart. System will restart now.");
					// Cleared before the shutdown is queued so that a further log on does not
					// trigger a second restart.
					RestartRequired = false;
					ServiceCallbackTriggerShutdown();
				}
				else
				{
					LantavoTracer.TraceInfo("No pending restart detected.");
				}
			}
			catch (Exception ex)
			{
				LantavoTracer.TraceException(ex);
			}
		}

		/// <summary>
		/// Deal with an exit of the external update process.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void FileProcess_Exited(object sender, EventArgs e)
		{
			// Only Process senders are handled; the handler detaches itself so the exited process
			// no longer references this controller.
			var process = sender as Process;
			if (process != null)
			{
				process.Exited -= FileProcess_Exited;
				_processExitCode = process.ExitCode;

				// Wakes the thread waiting in ServiceCallbackTriggerUpdate, which resets the event
				// after its wait.
				_resetEvent.Set();
			}
		}

		/// <summary>
		/// Stop the controller.
		/// </summary>
		public void Stop()
		{
			// Unregister the events registered in the constructor.
			ConnectionController.LogOnSuccessful -= ConnectionController_LogOnSuccessful;
		}

		#region ILantavoSoftwareUpdateController members

		/// <summary>
		/// Callback operation to validate an update. 
		/// </summary>
		/// <param name="updateId">The id of the update.</param>
		/// <param name="pathToUpdatePackage">The local path to the zip file of the update package.</param>
		public void ServiceCallbackVerifyUpdate(Guid updateId, string pathToUpdatePackage)
		{
			// Returns at once; the outer catch only sees failures to queue the task, not failures
			// of the verification itself.
			try
			{
				// Forward work into another thread.
				Task.Run(() =>
					{
						LantavoUpdatePackageStatus verifyStatus = null;
						try
						{
							verifyStatus = VerifyUpdate(updateId, pathToUpdatePackage);
						}
						catch (Exception ex)
						{
							LantavoTracer.TraceException(ex, pathToUpdatePackage);
							verifyStatus = new LantavoUpdatePackageStatus(
							false,
							"0.0.0.0",
							new List<string> { ex.Message, pathToUpdatePackage },
							new List<string> { ex.Message, pathToUpdatePackage });
						}
						finally
						{
							// Runs in finally so the server is informed on success and on failure;
							// if this call throws, the exception escapes the task and the trace
							// below is skipped.
							InformServerUpdateVerified(updateId, verifyStatus);
							LantavoTracer.TraceInfo("Informed the server that update to {0} is {1}", verifyStatus.VersionNumber, verifyStatus.Verified ? "valid" : "not valid");
						}
					});
			}
			catch (Exception ex)
			{
				LantavoTracer.TraceException(ex);
			}
		}

		/// <summary>
		/// Stop the service, install the update package and start the service again.
		/// </summary>
		/// <param name="updateId">The id of the update.</param>
		public void ServiceCallbackTriggerUpdate(Guid updateId)
		{
			try
			{
				// Forward work into another thread.
				Task.Run(() =>
				{
					// Records whether the service actually reached Stopped; the finally block
					// reboots when it did.
					var serviceWasStopped = false;
					try
					{
						var timeout = TimeSpan.FromMilliseconds(_serviceControlTimeout);
						// The dictionary indexer throws KeyNotFoundException for an id that
						// VerifyUpdate did not store; the outer catch traces it, and since the
						// service was not stopped and RestartRequired is false, no reboot follows.
						var package = _availableUpdates[updateId];
						if (package != null)
						{
							// Stop the service.
							using (var sc = new ServiceController(_serverServiceName))
							{
								try
								{
									if (sc != null)
									{
										LantavoTracer.TraceInfo("Stopping service {0} due to pending update.", sc.ServiceName);
										// If the service is not running or the wait times out, the
										// exception is traced, serviceWasStopped stays false and
										// the update still goes on.
										sc.Stop();
										sc.WaitForStatus(ServiceControllerStatus.Stopped, timeout);
										serviceWasStopped = true;
									}
									else
									{
										LantavoTracer.TraceWarning("Could not wrap instance of service {0} for update.", _serverServiceName);
									}
								}
								catch (Exception ex)
								{
									LantavoTracer.TraceException(ex);
								}
							}

							DirectoryInfo dir = null;
							int iterations = 0;
							bool tryAgain = false;

							// Item2 is the LantavoPackage read from PackageInfo.xml during
							// verification; Item1 is the path of the extracted MSI.
							var maintenance = package.Item2.Maintenance;

							// Remove existing files and folders before unpacking the update.
							if (maintenance != null)
							{
								LantavoTracer.TraceInfo("Found {0} folders to delete.", maintenance.FolderToDelete.Count);
								foreach (var item in maintenance.FolderToDelete)
								{
									dir = new DirectoryInfo(item.Path);
									if (dir.Exists)
									{
										iterations = 0;
										tryAgain = false;
										// Each delete is retried up to ten times on IOException,
										// for example while files are still locked. Attempts one
										// to nine each sleep one second; the tenth failure is
										// traced and ends the loop. tryAgain is set on success and
										// ends the loop early. Any other exception type leaves the
										// whole update block for the outer catch.
										do
										{
											try
											{
												dir.Delete(true);
												// Refresh reloads the cached state of the
												// DirectoryInfo after the delete.
												dir.Refresh();
												LantavoTracer.TraceInfo("Successfully deleted folder {0}", item.Path);
												tryAgain = true;
											}
											catch (IOException iox)
											{
												iterations++;
												if (iterations >= 10)
												{
													LantavoTracer.TraceException(iox);
												}
												else
												{
													Thread.Sleep(1000);
												}
											}
										} while (iterations < 10 && !tryAgain);
									}
								}

								LantavoTracer.TraceInfo("Found {0} files to delete.", maintenance.FileToDelete.Count);
								foreach (var item in maintenance.FileToDelete)
								{
									// Files that no longer exist are skipped without a trace.
									if (System.IO.File.Exists(item.Path))
									{
										iterations = 0;
										tryAgain = false;
										do
										{
											try
											{
												System.IO.File.Delete(item.Path);
												LantavoTracer.TraceInfo("Successfully deleted file {0}", item.Path);
												tryAgain = true;
											}
											catch (IOException iox)
											{
												iterations++;
												if (iterations >= 10)
												{
													LantavoTracer.TraceException(iox);
												}
												else
												{
													Thread.Sleep(1000);
												}
											}
										} while (iterations < 10 && !tryAgain);
									}
								}

								LantavoTracer.TraceInfo("Found {0} files to execute.", maintenance.FileToExecute.Count);
								var path = string.Empty;
								foreach (var item in maintenance.FileToExecute)
								{
									// Relative paths are resolved against the folder holding the
									// extracted MSI, where VerifyUpdate also extracted the other
									// package entries; for example, tool.exe beside
									// C:\Updates\pkg.msi becomes C:\Updates\tool.exe.
									path = Path.IsPathRooted(item.Path) ? item.Path : Path.Combine(Path.GetDirectoryName(package.Item1), item.Path);
									if (System.IO.File.Exists(path))
									{
										try
										{
											LantavoApplicationLoader.PROCESS_INFORMATION pinfo;
											// The command line is the full path, followed by a
											// space and the item's arguments when any are given.
											string param = string.IsNullOrEmpty(item?.CommandLine) ? path : path + " " + item.CommandLine;
											// The result of the start is only traced; the process
											// is then looked up by the id returned in pinfo.
											bool started = LantavoApplicationLoader.StartProcessAndBypassUAC(param, out pinfo);
											LantavoTracer.TraceInfo("Starting the process {0} returned {1}.", param, started);

											Process proc = Process.GetProcessById((int)pinfo.dwProcessId);
											if (proc != null)
											{
												// EnableRaisingEvents must be true for the Exited
												// event to be raised.
												proc.EnableRaisingEvents = true;
												proc.Exited += FileProcess_Exited;

												// Wait until the process exits or the maximum wait time elapses.
												_resetEvent.WaitOne(item.MaxWaitTime);
												// The wait is bounded by MaxWaitTime; after a
												// timeout the loop moves on while the process may
												// still run, and Reset prepares the shared event for
												// the next executable.
												_resetEvent.Reset();

												// Exit code zero is traced as info and any other
												// code as a warning; neither one stops the update.
												if (_processExitCode == 0)
												{
													LantavoTracer.TraceInfo("Executed {0}. The process returned {1}.", path, _processExitCode);
												}
												else
												{
													LantavoTracer.TraceWarning("Executed {0}. The process returned {1}.", path, _processExitCode);
												}
											}
											else
											{
												LantavoTracer.TraceError("Cannot get the process for id {0}.", pinfo.dwProcessId);
											}
										}
										catch (Exception ex)
										{
											LantavoTracer.TraceException(ex, "executing {0} {1}.", path, item.CommandLine);
										}
									}
									else
									{
										LantavoTracer.TraceError("Cannot execute {0} from {1}, because the file does not exist.", item.Path, path);
									}
								}
							}

							// The following block deletes directories, that the test system indicates to be empty via an internal update file.
							try
							{
								// _del.txt is read line by line, and each line names a directory
								// that is removed recursively. An IOException skips only that
								// line; any other error ends this cleanup block but not the
								// update.
								var del = Path.Combine(LocalFileStorageDirectory, "_del.txt");
								if (System.IO.File.Exists(del))
								{
									LantavoTracer.TraceInfo("{0} found. Processing deletes...", del);

									using (StreamReader sr = System.IO.File.OpenText(del))
									{
										while (!sr.EndOfStream)
										{
											string dirToDelete = sr.ReadLine();
											try
											{
												System.IO.Directory.Delete(dirToDelete, true);
												LantavoTracer.TraceInfo("{0} successfully deleted.", dirToDelete);
											}
											catch (IOException iox)
											{
												LantavoTracer.TraceError("Cannot delete {0}, Error: {1}", dirToDelete, iox.Message);
											}
										}
									}
								}
								else
								{
									LantavoTracer.TraceInfo("LocalFileStorageDirectory: {0}.", LocalFileStorageDirectory);
								}
							}
							catch (Exception ex)
							{
								LantavoTracer.TraceException(ex, "Error happened during test preparation cleanup");
							}

							// Start the installer process. Wait for it to finish.
							Process proc_msi = null;
							try
							{
								// Set before the installer starts, so the finally block reboots
								// even if starting or waiting fails, and a later log on also
								// restarts the system if this run is interrupted first.
								RestartRequired = true;
								LantavoTracer.TraceInfo("Start installing update from {0}...", package.Item1);
								proc_msi = Process.Start(package.Item1);
								// 600000 milliseconds is ten minutes; on a timeout the installer
								// is left running and the code goes on to the reboot in finally.
								int maxMilliseconds = 600000;
								if (proc_msi.WaitForExit(maxMilliseconds))
								{
									proc_msi.WaitForExit(); // Ensures the process has fully exited before reading the exit code.
									LantavoTracer.TraceInfo("Successfully executed {0}. The process returned {1}.", package.Item1, proc_msi.ExitCode);
								}
								else
								{
									LantavoTracer.TraceWarning("The execution of {0} did not finish within {1} milliseconds.", package.Item1, maxMilliseconds);
								}
							}
							catch (Exception ex)
							{
								LantavoTracer.TraceException(ex);
							}
						}
						else
						{
							LantavoTracer.TraceWarning("The update package for update with id {0} is null.", updateId);
						}
					}
					catch (Exception ex)
					{
						LantavoTracer.TraceException(ex);
					}
					finally
					{
						// We stopped the service for an update. We now think we accomplished it. Probabely shutdown the whole device.
						if (serviceWasStopped || RestartRequired)
						{
							// Any stopped service or started install ends in a reboot, even after
							// failures; the flag is cleared first so the log-on handler does not
							// restart again.
							RestartRequired = false;
							LantavoTracer.TraceWarning("System shutdown initiated to recover from incomplete update.");
							LantavoNetworkInfo.Reboot();
						}
					}
				});
			}
			catch (Exception ex)
			{
				LantavoTracer.TraceException(ex);
			}
		}

		/// <summary>
		/// Stop the service and restart the system.
		/// </summary>
		public void ServiceCallbackTriggerShutdown()
		{
			try
			{
				Task.Run(() =>
				{
					// Performs the same service stop as an update, but a failure to stop is only
					// traced and the reboot follows in any case.
					using (var sc = new ServiceController(_serverServiceName))
					{
						try
						{
							var timeout = TimeSpan.FromMilliseconds(_serviceControlTimeout);
							sc.Stop();
							sc.WaitForStatus(ServiceControllerStatus.Stopped, timeout);
						}
						catch (Exception ex)
						{
							LantavoTracer.TraceException(ex);
						}
					}

					LantavoTracer.TraceWarning("System shutdown initiated.");
					LantavoNetworkInfo.Reboot();
				});
			}
			catch (Exception ex)
			{
				LantavoTracer.TraceException(ex);
			}
		}
		#endregion

		#region IDisposable members

		/// <summary>
		/// One event and one exit code field serve all maintenance executables, so they are run and
		/// waited for strictly one after another.
		/// </summary>
		private readonly ManualResetEvent _resetEvent = new ManualResetEvent(false); // Set when an executed maintenance process exits.

		/// <summary>
		/// Maps an update id to the extracted MSI path and its package description. VerifyUpdate
		/// fills it and ServiceCallbackTriggerUpdate reads it. Entries are never removed, so a
		/// second successful verification of the same id makes Add throw.
		/// </summary>
		private readonly Dictionary<Guid, Tuple<string, LantavoPackage>> _availableUpdates = new Dictionary<Guid, Tuple<string, LantavoPackage>>();

		private bool _disposed;

		[LantavoTraceEntryExit]
		public void Dispose()
		{
			// The reset event is the only disposable field this pattern has to release.
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		private void Dispose(bool disposing)
		{
			// _disposed makes repeated calls do nothing.
			if (!_disposed)
			{
				if (disposing && _resetEvent != null)
				{
					_resetEvent.Dispose();
				}

				_disposed = true;
			}
		}
		#endregion

		#region Local methods to verify update packages

		/// <summary>
		/// A null status throws before the server is contacted; otherwise the result is sent
		/// through the communication context and the outcome that was sent is traced.
		/// </summary>
		private void InformServerUpdateVerified(Guid updateId, LantavoUpdatePackageStatus verifyStatus)
		{
			if (verifyStatus == null)
			{
				throw new ArgumentNullException("verifyStatus");
			}

			// Inform the server about valid result.
			CommunicationContext.Execute((service) =>
			{
				service.ServiceUpdateVerified(updateId, verifyStatus);
			}, "service.ServiceUpdateVerified(updateId, verifyStatus)", "InformServerUpdateVerified");
			if (verifyStatus.Verified)
			{
				LantavoTracer.TraceInfo("Informed the server that the update package with id {0} is valid.", updateId.ToString());
			}
			else
			{
				LantavoTracer.TraceInfo("Informed the server that the update package with id {0} is not valid.", updateId.ToString());
			}
		}

		/// <summary>
		/// Every check must pass for verifySuccess to become true: the information file, the
		/// product name, the file node, the MSI entry, the hash and a newer version. Exceptions
		/// inside the zip handling are only traced, so the method returns an unverified status
		/// instead of throwing.
		/// </summary>
		private LantavoUpdatePackageStatus VerifyUpdate(Guid updateId, string pathToUpdatePackage)
		{
			bool verifySuccess = false;
			string pathToControllerInstallationPackage = string.Empty;
			Version version = null;
			LantavoPackage package = null;
			List<string> alertMessages = new List<string>();
			List<string> alertMessageKeys = new List<string>(); // Localization keys of the messages provided by the setup.

			// Open package archive and read information file for the controller setup. Verify against already existing information.
			try
			{
				using (ZipArchive zipArchive = ZipFile.Open(pathToUpdatePackage, ZipArchiveMode.Read))
				{
					if (zipArchive != null)
					{
						ZipArchiveEntry informationEntry = zipArchive.GetEntry(_packageInformationFile);
						if (informationEntry != null)
						{
							using (var stream = informationEntry.Open())
							{
								package = LantavoXmlManager.XmlToEntity<LantavoPackage>(stream, new XmlSerializer(typeof(LantavoPackage)));
							}

							// Only packages whose ProductName equals this constant are accepted;
							// any other product ends verification as invalid.
							var node = package.ProductName == "BelsaNoKSetup" ? package : null;
							if (node != null)
							{
								var file = package.File;
								if (file != null)
								{
									string controllerSetupMSI = file.MsiFileName;
									string hash = file.MsiHash;
									// An unparsable version string throws here, and the catch
									// below then leads to an unverified status with an empty
									// version.
									version = new Version(file.Version);

									// Comments and localization keys of the delete entries are
									// collected for the status, and entries with empty text are
									// dropped; a null Maintenance throws here, so such a package
									// never verifies.
									alertMessages.AddRange(package.Maintenance.FolderToDelete.Where(x => !string.IsNullOrEmpty(x.Comment)).Select(x => x.Comment));
									alertMessages.AddRange(package.Maintenance.FileToDelete.Where(x => !string.IsNullOrEmpty(x.Comment)).Select(x => x.Comment));

									alertMessageKeys.AddRange(package.Maintenance.FolderToDelete.Where(x => !string.IsNullOrEmpty(x.LocalizationKey)).Select(x => x.LocalizationKey));
									alertMessageKeys.AddRange(package.Maintenance.FileToDelete.Where(x => !string.IsNullOrEmpty(x.LocalizationKey)).Select(x => x.LocalizationKey));

									ZipArchiveEntry controllerSetupEntry = zipArchive.GetEntry(controllerSetupMSI);
									string calculatedHash = string.Empty;
									if (controllerSetupEntry != null)
									{
										using (Stream stream = controllerSetupEntry.Open())
										{
											// The MSI is written next to the zip under its entry
											// name, replacing any file of that name, and the hash
											// is computed from this written copy.
											pathToControllerInstallationPackage = Path.Combine(Path.GetDirectoryName(pathToUpdatePackage), controllerSetupEntry.Name);
											using (FileStream outputFileStream = File.Create(pathToControllerInstallationPackage))
											{
												stream.CopyTo(outputFileStream);
												LantavoTracer.TraceInfo("Copied the controller update MSI to {0}", pathToControllerInstallationPackage);

												outputFileStream.Seek(0, SeekOrigin.Begin);
												using (SHA256 mySHA256 = SHA256Managed.Create())
												{
													// The expected hash in PackageInfo.xml must be the
													// Base64 text of the SHA-256 digest, and the ordinal
													// comparison below makes letter case significant.
													calculatedHash = Convert.ToBase64String(mySHA256.ComputeHash(outputFileStream));
												}
											}
										}

										verifySuccess = hash.Equals(calculatedHash, StringComparison.Ordinal);
										if (verifySuccess)
										{
											verifySuccess = version.CompareTo(ConnectionController.ProgramVersion.Version) > 0;
											if (verifySuccess)
											{
												LantavoTracer.TraceInfo("Successfully validated the package {0} from zip file {1}.", controllerSetupMSI, pathToUpdatePackage);
												// Extract all additional files of the package next to the msi installation file.
												string auxillaryPath = string.Empty;
												// All other entries, including PackageInfo.xml, are
												// written by file name beside the MSI; an entry that
												// fails to extract is traced and skipped without
												// affecting the result.
												foreach (var entry in zipArchive.Entries)
												{
													if (!controllerSetupEntry.Name.Equals(entry.Name))
													{
														try
														{ 
															using (Stream stream = entry.Open())
															{
																auxillaryPath = Path.Combine(Path.GetDirectoryName(pathToUpdatePackage), entry.Name);
																using (FileStream outputFileStream = File.Create(auxillaryPath))
																{
																	stream.CopyTo(outputFileStream);
																	LantavoTracer.TraceInfo("Copied auxiliary package content to {0}", auxillaryPath);
																}
															}
														}
														catch (InvalidDataException ix)
														{
															LantavoTracer.TraceWarning("Could not extract the entry {0} from package {1}. Error: {2}", entry.Name, controllerSetupMSI, ix.Message);
														}
														catch (IOException iox)
														{
															LantavoTracer.TraceWarning("Could not extract the entry {0} from package {1} to {2}. Error: {3}", entry.Name, controllerSetupMSI, auxillaryPath, iox.Message);
														}
														catch (ObjectDisposedException)
														{
															LantavoTracer.TraceError("The zip archive {0} was disposed while extracting items.", controllerSetupMSI);
														}
													}
												}
											}
											else
											{
												LantavoTracer.TraceWarning(
												"Validation of the package {0} from zip file {1} failed. The MSI version {2} cannot be used to update from {3}.",
												controllerSetupMSI,
												pathToUpdatePackage,
												version.ToString(),
												ConnectionController.ProgramVersion.Version.ToString());
											}
										}
										else
										{
											LantavoTracer.TraceWarning(
												"Validation of the package {0} from zip file {1} failed. The MSI hash {2} does not match the expected hash {3}.",
												controllerSetupMSI,
												pathToUpdatePackage,
												calculatedHash,
												hash);
										}
									}
									else
									{
										LantavoTracer.TraceWarning("Could not read the package {0} from zip file {1}.", controllerSetupMSI, pathToUpdatePackage);
									}
								}
								else
								{
									LantavoTracer.TraceWarning("Could not read file node from file {0}.", informationEntry.FullName);
								}
							}
							else
							{
								LantavoTracer.TraceWarning("Could not read controller node from file {0}.", informationEntry.FullName);
							}
						}
						else
						{
							LantavoTracer.TraceWarning("Could not read information file {0} from package {1}.", _packageInformationFile, pathToUpdatePackage);
						}
					}
					else
					{
						LantavoTracer.TraceWarning("Could not read update package from {0}.", pathToUpdatePackage);
					}
				}
			}
			catch (Exception ex)
			{
				LantavoTracer.TraceException(ex);
			}

			// Only verified packages are stored, so ServiceCallbackTriggerUpdate finds entries
			// only for ids that passed every check.
			if (verifySuccess)
			{
				_availableUpdates.Add(updateId, new Tuple<string, LantavoPackage>(pathToControllerInstallationPackage, package));
				LantavoTracer.TraceInfo("An update to from path {0} was added to the pending update dictionary.", pathToControllerInstallationPackage);
			}

			// The version is empty when verification failed before the version string was parsed.
			return new LantavoUpdatePackageStatus(verifySuccess, version != null ? version.ToString() : string.Empty, alertMessages, alertMessageKeys);
		}
		#endregion
	}
}
