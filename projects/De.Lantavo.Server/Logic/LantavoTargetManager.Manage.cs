/*
 * Implements the target-manager operations on the shared target list: finding and pinging the
 * print service of a printer, merging reported printer state, adding, replacing and deleting
 * targets, installing printer definition packages, and forwarding host printer actions and counter
 * resets. The methods that change targets (state merge, add, update, delete) follow one sequence:
 * reject calls after disposal or before initialization, change _targets under the write lock,
 * reset the cached deep clones, adjust host printer flags, then raise TargetChanged and queue a
 * change notice for connected clients. Package installation unpacks a zip into a temp folder,
 * copies validated definitions into the static printer directory, reloads the available
 * definitions and upgrades affected installed printers.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.Serialization;
using De.DorraRo;
using De.DorraRo.Model;
using De.Lantavo.Printer;
using De.Lantavo.Server.Logic;

namespace De.Lantavo.Server.Logic
{
    public sealed partial class LantavoTargetManager : ILantavoTargetManager
    {
        #region ILantavoTargetManager Members

        /// <summary>
        /// Retrieve the id of the PrintService with which the printer assigned to the given printer ID is communicating.
        /// </summary>
        /// <param name="printerId">Id of the printer to get the PrintService for.</param>
        /// <returns>ID of the PrintService.</returns>
        [LantavoTraceEntryExit]
        public Guid? GetPrintServiceForPrinter(long printerId)
        {
            // Most public entry points start with this guard pair. After Dispose the reader/writer
            // locks are disposed, and before Initialize neither the target list nor the available
            // definitions are loaded, so callers get an exception instead of a lookup on empty or
            // torn-down state.
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }

            if (!_initialized)
            {
                throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(DorraRoResource.SingletonNotInitialized, GetType().FullName));
            }

            LantavoInstalledPrinter printerToSet;
            try
            {
                // InstalledPrinters returns a list copied under the targets read lock, so no lock
                // is taken here. Single throws InvalidOperationException both when no printer and
                // when more than one printer has this ID, and both cases become a null result
                // below.
                printerToSet = InstalledPrinters.Single(x => x.Id == printerId);
            }
            catch (InvalidOperationException)
            {
                printerToSet = null;
            }

            if (printerToSet == null)
            {
                LantavoTracer.TraceError("There is no installed printer for the ID '{0}'.", printerId);
                return null;
            }

            // A printer that was never bound to a print service carries Guid.Empty. That is
            // reported as null instead of being returned, so callers only ever receive a real
            // client ID or null.
            if (printerToSet.PrintServiceId == Guid.Empty)
            {
                LantavoTracer.TraceError("There is no PrintService assigned to the printer with the ID '{0}'.", printerId);
                return null;
            }

            return printerToSet.PrintServiceId;
        }

        /// <summary>
        /// Returns the id of the Print Service which is connected to the server, so it can be addressed by a port handler.
        /// The current connection state is actively ensured by a Sync-Ping call to the Print Service.
        /// </summary>
        /// <param name="printerId">Id of the printer to get the PrintService for.</param>
        /// <returns>ID of the PrintService.</returns>
        [LantavoTraceEntryExit]
        public Guid? GetAvailablePrintServiceForPrinter(long printerId)
        {
            // A null from the lookup (unknown printer or no assigned service) skips the ping and
            // is passed through as null.
            Guid? retVal = GetPrintServiceForPrinter(printerId);
            Guid? result = null;
            if (retVal != null)
            {
                try
                {
                    // Ping is a round trip to the print service client. Only an
                    // InvalidOperationException from it counts as "not reachable" and leaves the
                    // result null; any other exception propagates to the caller.
                    _callbackManager.Ping(retVal.Value);
                    result = retVal;
                }
                catch (InvalidOperationException)
                {
                    LantavoTracer.TraceError("The PrintService assigned to the printer with the ID '{0}' could not be pinged. [Client-ID '{1}']", printerId, retVal.Value);
                }
            }
            return result;
        }

        /// <summary>
        /// Merges a state report from a client into the stored installed printer and spreads the
        /// consequences. An unknown or duplicated ID gives ArgumentException and a null report
        /// ArgumentNullException. For the host printer the configured maximum image length may be
        /// lowered, and TargetChanged is always raised with Changed plus the change flags found
        /// between the old and new state.
        /// </summary>
        [LantavoTraceEntryExit]
        public void UpdatePrinterStateInfo(LantavoPrinterStateInfo printerStateInfo, long printerId, LantavoClientTypes clientType)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }

            if (!_initialized)
            {
                throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(DorraRoResource.SingletonNotInitialized, GetType().FullName));
            }

            if (printerStateInfo == null)
            {
                throw new ArgumentNullException("printerStateInfo");
            }

            LantavoInstalledPrinter installedPrinter = null;
            try
            {
                // Single throws for zero or several matches; both are wrapped into an
                // ArgumentException naming printerId, keeping the original exception as inner
                // exception.
                installedPrinter = InstalledPrinters.Single(x => x.Id == printerId);
            }
            catch (Exception e)
            {
                throw new ArgumentException(LantavoNewToolsPortable.ExceptionFormat("There is no installed printer for the ID '{0}'.", printerId), "printerId", e);
            }

            if (installedPrinter == null)
            {
                throw new ArgumentException(LantavoNewToolsPortable.ExceptionFormat("There is no installed printer for the ID '{0}'.", printerId), "printerId");
            }

            // The difference is computed before the merge below, comparing the stored state with
            // the incoming one; after merging they would no longer differ. The resulting flags are
            // OR-ed into the TargetChanged event at the end of the method.
            var printerChanges = installedPrinter.PrinterStateInfo.ChangesBetweenPrinterStates(printerStateInfo);

            LantavoTracer.TraceInfo("Merge printer state info for {0} (Errors: {1}, Changes: {2}).",
                installedPrinter.DisplayName, printerStateInfo.State.Errors, printerChanges);

            // The merge mutates the printer object that _targets holds, so it runs under the write
            // lock; readers such as InstalledPrinters and ClonedInstalledPrinters then never copy
            // a half-merged state.
            _targetsReaderWriterLock.EnterWriteLock();
            try
            {
                MergePrinterStateInfos(installedPrinter, printerStateInfo, clientType);
            }
            finally
            {
                _targetsReaderWriterLock.ExitWriteLock();
            }

            // Setting the cache to null makes the next ClonedInstalledPrinters read deep-clone the
            // printers again, so the clones reflect the merged state. Every write path in this
            // class resets the cache the same way.
            lock (_clonedInstalledPrintersLock)
            {
                _clonedInstalledPrinters = null;
            }

            // For the host printer the longest printable image is limited by the printer itself
            // and by every installed roll feeder reporting a positive maximum height. Example:
            // printer maximum Y 1000, roll feeders with 800 and 0 (the 0 is filtered out) give
            // 800; a configured MaximumImageLength of 900 is lowered to 800 and clients get a Scan
            // change notice. A configured value already below the limit is never raised.
            if (installedPrinter.IsHostPrinter)
            {
                double maxImageHeight = installedPrinter.MaximumSize.Y;
                foreach (LantavoFeeder feeder in installedPrinter.PrinterStateInfo.Feeders.Where(x => x.Installed.Installed && x.Type == LantavoFeederType.RollFeeder && x.MaximumSize.Y > 0))
                {
                    maxImageHeight = Math.Min(maxImageHeight, feeder.MaximumSize.Y);
                }
                if (_serverSetting.SystemSetting.HostPrinterSetting.MaximumImageLength > maxImageHeight)
                {
                    _serverSetting.SystemSetting.HostPrinterSetting.MaximumImageLength = maxImageHeight;
                    _sessionManager.AddChangeInfoToAllClients(LantavoChanges.Scan);
                }
            }

            // The change notice to all clients is queued before the local event; printerChanges
            // comes from the comparison made before the merge.
            _sessionManager.AddChangeInfoToAllClients(LantavoChanges.Printer);
            OnTargetChanged(new LantavoTargetChangedEventArgs(printerId, LantavoTargetChangeTypes.Changed | printerChanges));
        }

        /// <summary>
        /// Adds a target to the database.
        /// </summary>
        /// <param name="target">The target to add.</param>
        /// <returns>The ID of the target.</returns>
        /// <exception cref="System.ObjectDisposedException">Thrown when <see cref="Dispose">Dispose</see> has been called before.</exception>
        /// <exception cref="System.InvalidOperationException">Thrown when <see cref="Initialize">Initialize</see> has not been called before.</exception>
        /// <exception cref="System.ArgumentNullException">Thrown when the <paramref name="target"/> parameter is <c>null</c>.</exception>
        [LantavoTraceEntryExit]
        public long AddTarget(ILantavoTarget target)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }

            if (!_initialized)
            {
                throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(DorraRoResource.SingletonNotInitialized, GetType().FullName));
            }

            if (target == null)
            {
                throw new ArgumentNullException("target");
            }

            // Declared outside the locked block because the host printer adjustment below runs
            // only after the write lock is released.
            LantavoInstalledPrinter installedPrinter = null;
            _targetsReaderWriterLock.EnterWriteLock();
            try
            {
                long newId;
                while (true)
                {
                    // IDs are taken from the local clock ticks. The loop retries until no existing
                    // target has the same value and it differs from the reserved scan ID, so two
                    // adds within the same tick still get distinct IDs; each retry is traced as a
                    // warning.
                    newId = DateTime.Now.Ticks;
                    if (!_targets.Where(x => x.Id == newId).Any() && newId != LantavoTargetManager.MagicPrinterIdForScan)
                    {
                        break;
                    }

                    LantavoTracer.TraceWarning("Duplicate ID '{0}' was generated for new printer. Try generating another one.", newId);
                }

                // Only installed printers, clusters and queues receive the generated ID. Any other
                // ILantavoTarget keeps the Id it arrived with, and that Id is what the method
                // returns.
                installedPrinter = target as LantavoInstalledPrinter;
                if (installedPrinter != null)
                {
                    installedPrinter.Id = newId;
                    // A new printer is registered with the printer module manager and bound to a
                    // print service before it becomes visible in _targets.
                    _printerModuleManager.RegisterPrinter(installedPrinter);
                    _sessionManager.AssignPrintServiceToPrinter(installedPrinter);
                    // Default color and mono media both start as the first media subset of the
                    // template's media group; if the group has no subset the defaults stay as
                    // provided by the caller.
                    var mediaInfoSubset = MediaManager.GetMediaInfoSubsetsByMediaGroupId(installedPrinter.Template.MediaGroupId).FirstOrDefault();
                    if (mediaInfoSubset != null)
                    {   
                        installedPrinter.DefaultColorMediaId = mediaInfoSubset.Identifier.MediaId;
                        installedPrinter.DefaultMonoMediaId = mediaInfoSubset.Identifier.MediaId;
                    }
                }
                else
                {
                    LantavoCluster clu = target as LantavoCluster;
                    if (clu != null)
                    {
                        clu.Id = newId;
                    }
                    else
                    {
                        LantavoQueue queue = target as LantavoQueue;
                        if (queue != null)
                            queue.Id = newId;
                    }
                }

                // Adding to the observable collection fires Targets_CollectionChanged, which
                // rewrites the XML file of every installed printer, so the new printer is
                // persisted here while the write lock is still held.
                _targets.Add(target);
            }
            finally
            {
                _targetsReaderWriterLock.ExitWriteLock();
            }

            if (installedPrinter != null)
            {
                // forceIsHostPrinter is false, so this only acts when the new printer already has
                // IsHostPrinter set; in that case all other printers are demoted and HostPrinter
                // is updated.
                AdjustHostPrinterAfterAddOrUpdate(installedPrinter, false);
            }

            lock (_clonedInstalledPrintersLock)
            {
                _clonedInstalledPrinters = null;
            }

            // The event carries the final ID and is raised only after the lock has been released.
            OnTargetChanged(new LantavoTargetChangedEventArgs(target.Id, LantavoTargetChangeTypes.New));
            _sessionManager.AddChangeInfoToAllClients(LantavoChanges.Printer);

            return target.Id;
        }

        /// <summary>
        /// Deletes the target with the given ID from the database.
        /// </summary>
        /// <param name="targetId">The target ID to delete.</param>
        /// <exception cref="System.ObjectDisposedException">Thrown when <see cref="Dispose">Dispose</see> has been called before.</exception>
        /// <exception cref="System.InvalidOperationException">Thrown when <see cref="Initialize">Initialize</see> has not been called before.</exception>
        [LantavoTraceEntryExit]
        public void DeleteTarget(long targetId)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }

            if (!_initialized)
            {
                throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(DorraRoResource.SingletonNotInitialized, GetType().FullName));
            }

            bool isHostPrinterChanged;

            _targetsReaderWriterLock.EnterWriteLock();
            try
            {
                // An unknown ID throws inside the try, so the finally still releases the write
                // lock.
                ILantavoTarget target = _targets.FirstOrDefault(x => x.Id == targetId);

                if (target == null)
                {
                    throw new ArgumentException(LantavoNewToolsPortable.ExceptionFormat("The target with the Id '{0}' is not found within the targets.", targetId), "targetId");
                }

                // Removing fires Targets_CollectionChanged, which deletes the printer's <Id>.XML
                // file and rewrites the remaining printers.
                _targets.Remove(target);

                LantavoInstalledPrinter installedPrinter = target as LantavoInstalledPrinter;
                if (installedPrinter != null)
                {
                    // A removed printer is unbound from its print service; clusters and queues
                    // have no service binding.
                    _sessionManager.RemovePrintServiceFromPrinter(installedPrinter);
                }

                // For a non-printer target installedPrinter is null and the result is false. For
                // the host printer the flag is cleared and HostPrinter is recomputed from the
                // remaining targets, which runs after the removal above.
                isHostPrinterChanged = AdjustHostPrinterAfterDelete(installedPrinter);
            }
            finally
            {
                _targetsReaderWriterLock.ExitWriteLock();
            }

            lock (_clonedInstalledPrintersLock)
            {
                _clonedInstalledPrinters = null;
            }

            // The HostPrinter flag tells listeners that the deleted target was the host printer;
            // otherwise Unknown adds no flag to Deleted.
            OnTargetChanged(new LantavoTargetChangedEventArgs(targetId, LantavoTargetChangeTypes.Deleted | (isHostPrinterChanged ? LantavoTargetChangeTypes.HostPrinter : LantavoTargetChangeTypes.Unknown)));
            _sessionManager.AddChangeInfoToAllClients(LantavoChanges.Printer);
        }

        /// <summary>
        /// Updates the given target in the database.
        /// </summary>
        /// <param name="target">The target to update.</param>
        /// <exception cref="System.ObjectDisposedException">Thrown when <see cref="Dispose">Dispose</see> has been called before.</exception>
        /// <exception cref="System.InvalidOperationException">Thrown when <see cref="Initialize">Initialize</see> has not been called before.</exception>
        /// <exception cref="System.ArgumentNullException">Thrown when the <paramref name="target"/> parameter is <c>null</c>.</exception>
        [LantavoTraceEntryExit]
        public void UpdateTarget(ILantavoTarget target)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }

            if (!_initialized)
            {
                throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(DorraRoResource.SingletonNotInitialized, GetType().FullName));
            }

            if (target == null)
            {
                throw new ArgumentNullException("target");
            }

            // Collects the per-field differences found by ChangesBetweenPrinters; they are OR-ed
            // into the final Changed event.
            LantavoTargetChangeTypes changes = LantavoTargetChangeTypes.Unknown;
            LantavoInstalledPrinter installedPrinter = null;
            // The stored target is found by Id. The incoming object is a different instance with
            // the same Id; an unknown Id throws before any state is touched.
            ILantavoTarget oldTarget = _targets.FirstOrDefault(x => x.Id == target.Id);

            if (oldTarget == null)
            {
                throw new ArgumentException(LantavoNewToolsPortable.ExceptionFormat("The target with the Id '{0}' is not found within the targets.", target.Id), "target");
            }

            // Everything from the list replacement to the print service rebinding sits in this
            // try. An exception there is only traced, and the host printer adjustment, cache reset
            // and notifications below still run.
            try
            {
                int collectionIndex = -1;

                _targetsReaderWriterLock.EnterWriteLock();
                try
                {
                    collectionIndex = _targets.IndexOf(oldTarget);
                    // Replacing at the same index keeps the target's position. The collection
                    // raises a Replace change whose old item has the same Id, so
                    // Targets_CollectionChanged deletes the XML file and then writes it again from
                    // the new object.
                    _targets[collectionIndex] = target;
                }
                finally
                {
                    // The write lock is released in a finally, so an exception from the replacement
                    // does not leave it held.
                    _targetsReaderWriterLock.ExitWriteLock();
                }

                installedPrinter = target as LantavoInstalledPrinter;
                LantavoInstalledPrinter oldInstalledPrinter = oldTarget as LantavoInstalledPrinter;
                if (installedPrinter != null)
                {
                    if (oldInstalledPrinter != null)
                    {
                        changes |= oldInstalledPrinter.ChangesBetweenPrinters(installedPrinter);

                        // The old printer's live state object is kept: the incoming state is
                        // merged into it and it is attached to the new printer, so state reported
                        // by the print service survives an edit that carries an older or partial
                        // state copy.
                        LantavoPrinterStateInfo currentPrinterstateInfo = oldInstalledPrinter.PrinterStateInfo;
                        currentPrinterstateInfo.Merge(installedPrinter.PrinterStateInfo, LantavoUpdateMode.AppendAndReplace);
                        installedPrinter.PrinterStateInfo = currentPrinterstateInfo;

                        // With an unchanged print service the service receives the updated
                        // printer. Otherwise the printer is first unbound from the old service and
                        // then assigned to the new one.
                        if (oldInstalledPrinter.PrintServiceId == installedPrinter.PrintServiceId)
                        {
                            _sessionManager.UpdatePrinterAtPrintService(installedPrinter);
                        }
                        else
                        {
                            _sessionManager.RemovePrintServiceFromPrinter(oldInstalledPrinter);
                            _sessionManager.AssignPrintServiceToPrinter(installedPrinter);
                        }
                    }
                    else
                    {
                        // Reached when a target of another type is replaced by a printer with the
                        // same Id; the printer is then bound to a print service like a newly added
                        // one.
                        LantavoTracer.TraceThisCannotHappen("The type of target with the Id '{0}' has been changed.", target.Id);
                        _sessionManager.AssignPrintServiceToPrinter(installedPrinter);
                    }
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }

            if (installedPrinter != null)
            {
                // Same host printer handling as in AddTarget: only a printer already flagged as
                // host demotes the others.
                AdjustHostPrinterAfterAddOrUpdate(installedPrinter, false);
            }

            lock (_clonedInstalledPrintersLock)
            {
                _clonedInstalledPrinters = null;
            }

            OnTargetChanged(new LantavoTargetChangedEventArgs(target.Id, LantavoTargetChangeTypes.Changed | changes));
            _sessionManager.AddChangeInfoToAllClients(LantavoChanges.Printer);
        }

        /// <summary>
        /// Gets the target with the given ID from the database.
        /// </summary>
        /// <param name="targetId">The target ID to get.</param>
        /// <returns>The target with the given ID.</returns>
        /// <exception cref="System.ObjectDisposedException">Thrown when <see cref="Dispose">Dispose</see> has been called before.</exception>
        /// <exception cref="System.InvalidOperationException">Thrown when <see cref="Initialize">Initialize</see> has not been called before.</exception>
        [LantavoTraceEntryExit]
        public ILantavoTarget GetTarget(long targetId)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }

            if (!_initialized)
            {
                throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(DorraRoResource.SingletonNotInitialized, GetType().FullName));
            }

            _targetsReaderWriterLock.EnterReadLock();
            try
            {
                // SingleOrDefault yields null for an unknown ID and throws
                // InvalidOperationException if two targets share the ID.
                return _targets.SingleOrDefault(x => x.Id == targetId);
            }
            finally
            {
                _targetsReaderWriterLock.ExitReadLock();
            }
        }

        /// <summary>
        /// Returns a list containing all printers which are assigned with the given target.
        /// </summary>
        /// <param name="targetId">Id of the target to get the printers for.</param>
        /// <returns>List of printers assigned to the given target or clustered by it.</returns>
        /// <exception cref="System.ObjectDisposedException">Thrown when <see cref="Dispose">Dispose</see> has been called before.</exception>
        /// <exception cref="System.InvalidOperationException">Thrown when <see cref="Initialize">Initialize</see> has not been called before.</exception>
        /// <exception cref="System.ArgumentException">Thrown when the <paramref name="targetId"/> parameter is less than 1 or no valid target was found.</exception>
        [LantavoTraceEntryExit]
        public ICollection<LantavoInstalledPrinter> GetPrintersForTargetId(long targetId)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }

            if (!_initialized)
            {
                throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(DorraRoResource.SingletonNotInitialized, GetType().FullName));
            }

            ILantavoTarget target = null;

            _targetsReaderWriterLock.EnterReadLock();
            try
            {
                // Only the lookup runs under the read lock; the type checks below work on the
                // found object.
                target = _targets.SingleOrDefault(x => x.Id == targetId);
            }
            finally
            {
                _targetsReaderWriterLock.ExitReadLock();
            }

            ICollection<LantavoInstalledPrinter> printers;

            // A printer yields itself and a queue yields its single printer, each wrapped in a new
            // read-only list; a cluster returns its own PrinterList object. An unknown ID leaves
            // target null, every cast fails and the method throws ArgumentException.
            LantavoInstalledPrinter installedPrinter = target as LantavoInstalledPrinter;
            if (installedPrinter != null)
            {
                printers = new LantavoInstalledPrinter[] { installedPrinter }.ToList().AsReadOnly();
            }
            else
            {
                LantavoQueue queue = target as LantavoQueue;
                if (queue != null)
                {
                    printers = new LantavoInstalledPrinter[] { queue.Printer }.ToList().AsReadOnly();
                }
                else
                {
                    LantavoCluster cluster = target as LantavoCluster;
                    if (cluster != null)
                    {
                        printers = cluster.PrinterList;
                    }
                    else
                    {
                        throw new ArgumentException(LantavoNewToolsPortable.ExceptionFormat("The given Id '{0}' does not represent a valid target.", targetId), "targetId");
                    }
                }
            }

            return printers;
        }

        /// <summary>
        /// Method used by Client to upload a new printer definition in the form of 
        /// </summary>
        /// <param name="filePath">Full Path to the new printer package</param>
        [LantavoTraceEntryExit]
        public void AddPrinterPackage(string filePath)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }

            if (!_initialized)
            {
                throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(DorraRoResource.SingletonNotInitialized, GetType().FullName));
            }

            if (string.IsNullOrEmpty(filePath))
            {
                throw new ArgumentNullException("filePath");
            }

            if (!File.Exists(filePath))
            {
                throw new ArgumentException(LantavoNewToolsPortable.ExceptionFormat("File {0} not found", filePath));
            }

            // The local overload passes no interaction ID and an empty client ID, so
            // NotifyPackageInstallationStatus sends nothing back. The three-argument overload
            // repeats the same checks.
            AddPrinterPackage(filePath, null, Guid.Empty);

        }

        /// <summary>
        /// Adds the printer package provided al given file path remotely by from a client.
        /// </summary>
        /// <param name="filePath">Full Path to the new printer package</param>
        /// <param name="interactionId"></param>
        /// <param name="clientId"></param>
        [LantavoTraceEntryExit]
        public void AddPrinterPackage(string filePath, Guid? interactionId, Guid clientId)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }

            if (!_initialized)
            {
                throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(DorraRoResource.SingletonNotInitialized, GetType().FullName));
            }

            if (string.IsNullOrEmpty(filePath))
            {
                throw new ArgumentNullException("filePath");
            }

            if (!File.Exists(filePath))
            {
                throw new ArgumentException(LantavoNewToolsPortable.ExceptionFormat("File {0} not found", filePath));
            }

            bool success = false;

            // The package is unpacked into a temp folder named after the package file without its
            // extension; for example "Model.zip" unpacks into "<temp>\Model".
            string unpackedFilesFolder = Path.Combine(LantavoNewTools.GetTempPath(), Path.GetFileNameWithoutExtension(filePath));
            try
            {
                // Corrupt archives (InvalidDataException) and I/O failures take the same path: the
                // error is traced, any partly extracted folder is removed and failure is reported
                // to the requesting client before returning.
                ZipFile.ExtractToDirectory(filePath, unpackedFilesFolder);
            }
            catch (InvalidDataException ex)
            {
                LantavoTracer.TraceError("File {0} could not be unpacked. Error: {1}", filePath, ex.MessageAndType());
                DeleteUnpackedPackageFolder(unpackedFilesFolder);
                NotifyPackageInstallationStatus(interactionId, clientId, success);
                return;
            }
            catch (IOException ex)
            {
                LantavoTracer.TraceError("File {0} could not be unpacked. Error: {1}", filePath, ex.MessageAndType());
                DeleteUnpackedPackageFolder(unpackedFilesFolder);
                NotifyPackageInstallationStatus(interactionId, clientId, success);
                return;
            }
            finally
            {
                // The finally runs on the early returns and on the success path, so deletion of
                // the uploaded package file is always attempted once extraction has been tried; a
                // failed delete only produces a warning.
                try
                {
                    // unpacked, no need to keep around anymore
                    File.Delete(filePath);
                }
                catch (Exception)
                {
                    LantavoTracer.TraceWarning("Could not delete printer package file at {0}", filePath);
                }
            }

            // Look for the printer definitions in the unpacked folder or in its only child folder
            string filesSourceFolder = unpackedFilesFolder;
            // Definitions may sit at the top of the archive or inside one wrapping folder.
            // Example: an archive holding only "Model/a.xml" has no XML at the top and exactly one
            // child folder, so "Model" becomes the source folder; with two child folders nothing
            // more is searched and the package counts as empty.
            string[] xmlFiles = Directory.GetFiles(unpackedFilesFolder, "*.xml");
            if (!xmlFiles.Any())
            {
                string [] childFolders = Directory.GetDirectories(unpackedFilesFolder);
                if (childFolders.Count() == 1)
                {
                    xmlFiles = Directory.GetFiles(childFolders.First(), "*.xml");
                    if (xmlFiles.Any())
                    {
                        filesSourceFolder = childFolders.First();
                    }
                }
            }

            if (xmlFiles.Any())
            {
                try
                {
                    // DirectoryNotFoundException comes from CheckSubFolders when a definition
                    // points at a Bidi, resource, media or media template folder outside the
                    // package or missing from it. It is swallowed here, success stays false and
                    // the client is told the install failed.
                    success = AddOrUpdateAvailablePrinter(filesSourceFolder);
                }
                catch (DirectoryNotFoundException)
                {
                }
                finally
                {
                    // can linger around now after folder contents were moved elsewhere, needs to go
                    DeleteUnpackedPackageFolder(unpackedFilesFolder);
                }
            }
            else
            {
                LantavoTracer.TraceInfo("Printer package {0} did not contain any printer definitions.", filePath);
                DeleteUnpackedPackageFolder(unpackedFilesFolder);
            }

            // Reports the outcome of the normal path; the unpack failure paths have already
            // reported before returning, so each call that returns reports once.
            NotifyPackageInstallationStatus(interactionId, clientId, success);
        }

        /// <summary>
        /// Sends the install result to a client only when both an interaction ID and a non-empty
        /// client ID are given; the interaction ID is passed back together with the status.
        /// </summary>
        private void NotifyPackageInstallationStatus(Guid? interactionId, Guid clientId, bool success)
        {
            if (interactionId != null && clientId != Guid.Empty)
            {
                /*
                 * Execute returns a PrintServer-callback instance for the given client.
                 * This instance's function then forwards the result to the given client.
                 */
                _callbackManager.Execute(clientId,
                    service => service.ServiceCallbackNotifyPackageInstallationStatus(
                    interactionId.Value,
                    new LantavoPackageInstallationStatus(success)));
            }
        }

        /// <summary>
        /// Recursively deletes the temp folder when it exists. Failures are traced as warnings and
        /// never propagate, so cleanup cannot replace the install result with an exception.
        /// </summary>
        private static void DeleteUnpackedPackageFolder(string unpackedFilesFolder)
        {
            try
            {
                if (Directory.Exists(unpackedFilesFolder))
                {
                    Directory.Delete(unpackedFilesFolder, true);
                }
            }
            catch (Exception)
            {
                LantavoTracer.TraceWarning("Could not delete printer package temp folder at {0}", unpackedFilesFolder);
            }
        }

        /// <summary>
        /// Checks if a given folder contains printer package files, reads and sorts out available printers.
        /// All available printer definitions are replaced by those in the given folder if a valid update.
        /// Updates to installed printer objects are carried out, no additional user interaction required.
        /// Does not clear the given source folder.
        /// </summary>
        /// <param name="sourceFolder">The source folder to read package data from.</param>
        /// <returns>True if there were new available printers added.</returns>
        [LantavoTraceEntryExit]
        public bool AddOrUpdateAvailablePrinter(string sourceFolder)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }

            if (!_initialized)
            {
                throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(DorraRoResource.SingletonNotInitialized, GetType().FullName));
            }

            if (string.IsNullOrEmpty(sourceFolder))
            {
                throw new ArgumentNullException("sourceFolder");
            }

            if (!Directory.Exists(sourceFolder))
            {
                throw new ArgumentException(LantavoNewToolsPortable.ExceptionFormat("Folder {0} not found", sourceFolder));
            }
            LantavoTracer.TraceInfo("Start add or update static printer from {0}", sourceFolder);

            // Becomes true only when definition files were actually copied, either into an
            // existing package folder or as a new folder; it is the return value.
            bool atLeastOneUpdateDone = false;
            List<LantavoInstalledPrinter> installedPrintersToReload = new List<LantavoInstalledPrinter>();
            string[] xmlFiles = Directory.GetFiles(sourceFolder, "*.xml");
            List<LantavoPrinterInfo> newAvailablePrinters = new List<LantavoPrinterInfo>();

            LantavoPrinterInfo info = null;

            //Check if new printer packege has media catallogs and bidis
            foreach (string file in xmlFiles)
            {
                // insertDefaultPaths is false so a definition without a resource or media template
                // path keeps it empty instead of pointing at a default subfolder the package may
                // lack. CheckSubFolders then turns each path into a full path inside the package
                // and throws DirectoryNotFoundException when it is outside or missing, which ends
                // the whole method.
                info = ReadAvailablePrinter(file, false);

                if (info != null)
                {
                    newAvailablePrinters.Add(info);
                    CheckSubFolders(info);
                }
            }


            // An empty destinationFolder means nothing is reloaded at the end; each branch below
            // sets it only when files are placed under the static printer directory.
            string destinationFolder = string.Empty;
            if (!newAvailablePrinters.Any())
            {
                LantavoTracer.TraceInfo("Source folder {0} did not contain any printer definitions", sourceFolder);
            }
            else if (newAvailablePrinters.Any(x => _availablePrinterInfos.Select(y => y.Template.Id).Contains(x.Template.Id)))
            {
                // This is an upgrade of existing printer
                List<LantavoPrinterInfo> replacedAvailablePrinters = _availablePrinterInfos.Where(x => newAvailablePrinters.Any(y => y.Template.Id == x.Template.Id && !IsDowngradeVersion(x.LantavoHeader.XmlFile.Version, y.LantavoHeader.XmlFile.Version))).ToList();

                // Security check that all printers use the same output folder (=basepath)
                var usedOutputFolders = replacedAvailablePrinters.Select(x => x.Template.BasePath).Distinct().ToList();
                // replacedAvailablePrinters holds the known definitions whose template ID appears
                // in the package with a version that is not older; installed 2.1 against package
                // 2.0 is excluded by IsDowngradeVersion. A package of only downgrades leaves no
                // base path and nothing is copied. All replaced definitions must share one base
                // path, which becomes the destination.
                if (!usedOutputFolders.Any())
                {
                    LantavoTracer.TraceError("Update package is a downgrade version.");
                }
                else if (usedOutputFolders.Count == 1)
                {
                    destinationFolder = usedOutputFolders.Single();

                    List<string> failedMediaPackage = new List<string>();
                    string mediaFile = string.Empty;
                    var newBidiResourcePath = new List<string>();
                    // Every XML file in each distinct media folder of the package is merged into
                    // the media database under the first new printer's media group. A file
                    // rejected with ArgumentException is remembered and copied into the installed
                    // media folder after the definitions have been updated.
                    foreach (string sourceMediaFile in newAvailablePrinters.Select(x => x.Template.MediaPath).Where(x => !String.IsNullOrEmpty(x)).Distinct())
                    {
                        foreach (string file in Directory.GetFiles(sourceMediaFile, "*.xml"))
                        {
                            mediaFile = Path.GetExtension(file);
                            if (!String.IsNullOrEmpty(mediaFile) && mediaFile.ToUpperInvariant() == ".XML")
                            {
                                try
                                {
                                    MediaManager.MergeMedia(file, newAvailablePrinters.First().Template.MediaGroupId);
                                }
                                catch (ArgumentException)
                                {
                                    failedMediaPackage.Add(file);
                                }
                            }

                        }
                    }

                    // Update basePath, bidi path and resource path
                    newBidiResourcePath.Clear();
                    // The Bidi, resource and media template folders of the package are gathered so
                    // they can be copied into same-named subfolders of the destination.
                    newBidiResourcePath.AddRange(newAvailablePrinters.Select(x => x.Template.BidiPath).Where(x => !String.IsNullOrEmpty(x)).Distinct());
                    newBidiResourcePath.AddRange(newAvailablePrinters.Select(x => x.Template.ResourcePath).Where(x => !String.IsNullOrEmpty(x)).Distinct());
                    {
                        List<string> mediaTemplates = newAvailablePrinters.Select(x => x.Template.MediaTemplatesPath).Where(x => !String.IsNullOrEmpty(x)).Distinct().ToList();
                        newBidiResourcePath.AddRange(mediaTemplates);

                        try
                        {
                            // Don't copy in the source folders, delete all files form destination folders.
                            foreach (string mediaTemplatePath in mediaTemplates)
                            {
                                // Entries with an extension are not treated as folders and are
                                // only warned about. For a folder, its installed counterpart
                                // destination\<folder name> loses its top-level files first, so
                                // media templates no longer in the package do not remain;
                                // subfolders are left alone.
                                if (string.IsNullOrEmpty(Path.GetExtension(mediaTemplatePath)))
                                {
                                    string mediaTemplatePathInstalled = Path.Combine(destinationFolder, Path.GetFileName(mediaTemplatePath));
                                    DirectoryInfo sourceInfo = new DirectoryInfo(mediaTemplatePathInstalled);
                                    LantavoTracer.TraceInfo("Delete files in \"{0}\".", mediaTemplatePathInstalled);
                                    foreach (FileInfo fileInfo in sourceInfo.GetFiles())
                                    {
                                        fileInfo.Delete();
                                    }
                                }
                                else
                                {
                                    LantavoTracer.TraceWarning("Unexpected folder \"{0}\"!", mediaTemplatePath);
                                }
                            }
                        }
                        catch (Exception exc)
                        {
                            LantavoTracer.TraceError("Exception while clearing media-templates-folder: {0}", exc.MessageAndType());
                        }

                        // Copy all files of media templates/resource/bidi to destination folders.
                        try
                        {
                            DirectoryInfo sourceInfo = null;
                            string destinationFolderPath = null;
                            foreach (string path in newBidiResourcePath)
                            {
                                // Each gathered folder is copied to destination\<folder name>; for
                                // example "<temp>\Model\Bidi" goes to "<base path>\Bidi".
                                if (string.IsNullOrEmpty(Path.GetExtension(path)))
                                {
                                    destinationFolderPath = Path.Combine(destinationFolder, Path.GetFileName(path));
                                    sourceInfo = new DirectoryInfo(path);
                                    LantavoTracer.TraceInfo("Copy files from \"{0}\" to \"{1}\".", sourceInfo, destinationFolderPath);

                                    LantavoNewTools.Copy(sourceInfo, destinationFolderPath, true, true);
                                }
                                else
                                {
                                    LantavoTracer.TraceWarning("Unexpected folder \"{0}\"!", path);
                                }
                            }

                            LantavoHeader packageHeader = null, installedHeader = null;
                            string toInstallPath = null;
                            bool updatePrinterMetaData;

                            // Each definition XML overwrites the installed file when no installed
                            // file exists, when the installed header cannot be read, or when the
                            // package version is higher. Example: package 1.10 against installed
                            // 1.9 is copied because Version compares each part numerically; equal
                            // versions are skipped.
                            foreach (string xmlFileSource in xmlFiles)
                            {
                                updatePrinterMetaData = true;
                                packageHeader = LantavoXmlManager.GetXmlHeader(xmlFileSource);
                                toInstallPath = Path.Combine(destinationFolder, Path.GetFileName(xmlFileSource));
                                if (File.Exists(toInstallPath))
                                {
                                    installedHeader = LantavoXmlManager.GetXmlHeader(toInstallPath);
                                    if (packageHeader == null)
                                    {
                                        // This should never happen, as only files with read header from client are handled here.
                                        LantavoTracer.TraceError("Could not read header from {0} to be installed", xmlFileSource);
                                        updatePrinterMetaData = false;
                                    }
                                    else if (installedHeader == null)
                                    {
                                        LantavoTracer.TraceError("Could not read header from {0} already installed.", xmlFileSource);
                                        updatePrinterMetaData = true;
                                    }
                                    else
                                    {
                                        // The Version constructor throws on a malformed version
                                        // string; that exception leaves the loop and lands in the
                                        // outer catch, so atLeastOneUpdateDone stays false.
                                        updatePrinterMetaData = (new Version(packageHeader.XmlFile.Version)).CompareTo(new Version(installedHeader.XmlFile.Version)) > 0;
                                        if (!updatePrinterMetaData)
                                        {
                                            LantavoTracer.TraceInfo("Skipping update of printer definition file {0}, local version {1} is newer or same as {2}",
                                                Path.GetFileName(xmlFileSource),
                                                installedHeader.XmlFile.Version,
                                                packageHeader.XmlFile.Version);
                                        }
                                    }

                                }
                                if (updatePrinterMetaData)
                                {
                                    File.Copy(xmlFileSource, toInstallPath, true);
                                    LantavoTracer.TraceInfo("Updated printer definition file {0}", Path.GetFileName(xmlFileSource));
                                }
                            }
                            // copy media when update is complete to avoid overwrite of xmlfiles
                            foreach (string file in failedMediaPackage)
                            {
                                try
                                {
                                    File.Copy(file, Path.Combine(replacedAvailablePrinters.First().Template.MediaPath, Path.GetFileName(file)));
                                }
                                catch (IOException exc)
                                {
                                    if (replacedAvailablePrinters != null && replacedAvailablePrinters.First()?.Template?.MediaPath != null)
                                    {
                                        LantavoTracer.TraceException(exc, "Could not copy {0} to {1}.", file, Path.Combine(replacedAvailablePrinters.First().Template.MediaPath, Path.GetFileName(file)));
                                    }
                                    else
                                    {
                                        LantavoTracer.TraceException(exc, "Could not copy {0}. Possible cause is the copy target path, as it could not be resolved for tracing, too.", file);
                                    }
                                }

                            }

                            // Reached only if every copy step above finished without throwing.
                            atLeastOneUpdateDone = true;
                            LantavoTracer.TraceInfo("Updated printer definitions for {0}", string.Join(", ", newAvailablePrinters.Select(x => x.PrinterDescription.DisplayName)));
                        }
                        catch (Exception exc)
                        {
                            LantavoTracer.TraceError("Exception while copying printer definition files: {0}", exc.MessageAndType());
                        }

                        //backup printer
                        installedPrintersToReload.AddRange(InstalledPrinters.Where(x => newAvailablePrinters.Any(y => y.Template.Id == x.Template.Id) && !installedPrintersToReload.Contains(x)).ToList());

                        // remove old definition
                        _availablePrinterInfos.RemoveAll(x => newAvailablePrinters.Any(y => y.Template.Id == x.Template.Id)); // remove old registration
                        // Old registrations are dropped by template ID and also by base path,
                        // compared case-insensitively, so every definition that lived in the
                        // destination folder is removed and re-read from disk below, including
                        // ones the package did not contain. The line before collected the
                        // installed printers of affected templates for the upgrade step.
                        _availablePrinterInfos.RemoveAll(x => x.Template.BasePath.ToUpperInvariant() == destinationFolder.ToUpperInvariant()); // remove old printers
                    }
                }
                else
                {
                    // Reached when the replaced definitions are spread over more than one base
                    // path; nothing is copied.
                    LantavoTracer.TraceError("Update package contains no printer definition.");
                }
            }
            else
            {
                // This is a new printer
                // Copy new folder to static.
                destinationFolder = Path.Combine(StaticPrinterDirectory, Path.GetFileNameWithoutExtension(xmlFiles.First()));
                // A new package is copied as a whole into a folder under the static printer
                // directory named after its first XML file. On failure the partial folder is
                // removed and destinationFolder is cleared so nothing is reloaded.
                try
                {
                    LantavoNewTools.Copy(new DirectoryInfo(sourceFolder), destinationFolder, true, true);

                    atLeastOneUpdateDone = true;
                    LantavoTracer.TraceInfo("Added printer definitions for {0}", string.Join(", ", newAvailablePrinters.Select(x => x.PrinterDescription.DisplayName)));
                }
                catch (Exception exc)
                {
                    LantavoTracer.TraceError("Exception while copying printer definition files: {0}", exc.MessageAndType());
                    // Clean up unfinished destination directory again.
                    try
                    {
                        Directory.Delete(destinationFolder, true);
                    }
                    catch
                    {
                    }

                    destinationFolder = string.Empty;
                }
            }

            // Reload the new printer info.
            if (!String.IsNullOrEmpty(destinationFolder))
            {
                IEnumerable<LantavoPrinterInfo> loadedPrinters = null;
                try
                {
                    // The destination folder is re-read under the available-printer write lock.
                    // For updates the old registrations were removed above, so updated definitions
                    // are not listed twice; CleanupPrinterInfoReaders runs after loading, as in
                    // GetAllAvailablePrinters.
                    _availablePrintersReaderWriterLock.EnterWriteLock();
                    loadedPrinters = LoadAvailablePrinterFromDirectory(destinationFolder);
                    _availablePrinterInfos.AddRange(loadedPrinters);
                    _printerModuleManager.CleanupPrinterInfoReaders();
                }
                finally
                {
                    _availablePrintersReaderWriterLock.ExitWriteLock();
                }

                LantavoTracer.TraceInfo("Reloaded static printer definitions from {0}", destinationFolder);
                _sessionManager.AddChangeInfoToAllClients(LantavoChanges.AvailablePrinter);
                // Clients get an AvailablePrinter change notice, and AvailablePrinterChanged
                // carries the freshly loaded infos.
                OnAvailablePrinterAdded(loadedPrinters);

                // Upgrade installed printer, for affected ones.
                // The installed HostPrinter might get assigned to a different template id and get automatically upgraded here, too.
                foreach (var installed in installedPrintersToReload)
                {
                    // UpgradePrinter returns null when the template is unknown or the version
                    // equals the installed one. Otherwise the replacement takes the same index in
                    // _targets, which fires Targets_CollectionChanged and rewrites that printer's
                    // XML file.
                    LantavoInstalledPrinter upgradedPrinter = UpgradePrinter(installed);
                    if (upgradedPrinter != null)
                    {
                        _targets[_targets.IndexOf(installed)] = upgradedPrinter;
                        OnTargetChanged(new LantavoTargetChangedEventArgs(installed.Id, LantavoTargetChangeTypes.Changed));
                    }
                }
                if (installedPrintersToReload.Any())
                {
                    LantavoTracer.TraceInfo("Updated affected installed printers {0}.", string.Join(", ", installedPrintersToReload.Select(x => x.DisplayName)));
                    _sessionManager.AddChangeInfoToAllClients(LantavoChanges.Printer);
                }
            }

            return atLeastOneUpdateDone;
        }

        /// <summary>
        /// Execute <see cref="LantavoExecuteFunction"/> for the host printer.
        /// Checks the executed function for standby and wake-up.
        /// </summary>
        /// <param name="openApiExecuteFunction">The <see cref="LantavoExecuteFunction"/>.</param>
        /// <param name="additionalParameter">The additional parameter for the <see cref="LantavoExecuteFunction"/>.</param>
        /// <exception cref="System.ObjectDisposedException">Occurs if the object was disposed.</exception>
        /// <exception cref="System.InvalidOperationException">Throws if no HostPrinter was found.</exception>
        [LantavoTraceEntryExit]
        public void ExecuteHostPrinterAction(LantavoOpenApiExecuteFunction openApiExecuteFunction, int additionalParameter)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }

            // HostPrinter is null when no printer is flagged as host; the action then fails with
            // InvalidOperationException.
            if (HostPrinter == null)
            {
                throw new InvalidOperationException(DorraRoResource.NoHostprinter);
            }

            // Power, preheat, pull-down, reserve, startup, wake-up and standby functions raise
            // WakeUpPrinterNeeded first; every function, including these, is then forwarded to the
            // host printer through the session manager.
            if (openApiExecuteFunction == LantavoOpenApiExecuteFunction.Power || openApiExecuteFunction == LantavoOpenApiExecuteFunction.Preheat ||
                 openApiExecuteFunction == LantavoOpenApiExecuteFunction.Pulldown || openApiExecuteFunction == LantavoOpenApiExecuteFunction.Reserve ||
                 openApiExecuteFunction == LantavoOpenApiExecuteFunction.SimpleStartUp || openApiExecuteFunction == LantavoOpenApiExecuteFunction.WakeUp ||
                 openApiExecuteFunction == LantavoOpenApiExecuteFunction.StandBy || openApiExecuteFunction == LantavoOpenApiExecuteFunction.EndStandBy)
            {
                OnWakeUpPrinterNeeded();
            }

            _sessionManager.ExecuteHostPrinterAction(HostPrinter, openApiExecuteFunction, additionalParameter);
        }

        /// <summary>
        /// Resets the host printer counter.
        /// </summary>
        /// <param name="resetMethod"></param>
        [LantavoTraceEntryExit]
        public void ResetHostPrinterCounter(LantavoHostPrinterCounterReset resetMethod)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }

            if (HostPrinter == null)
            {
                throw new InvalidOperationException(DorraRoResource.NoHostprinter);
            }

            LantavoOpenApiCounters hostPrinteroldCounter;
            try
            {
                // The chain from PrinterStateInfo down to Counter can be null at any step. A
                // NullReferenceException anywhere is reported as InvalidOperationException, so
                // callers learn that the host printer lacks OpenApi counter state.
                hostPrinteroldCounter = _hostPrinter.PrinterStateInfo.PrinterSpecific.PrinterStatePrinterSpecificOpenApi.Counter;
            }
            catch (NullReferenceException ex)
            {
                throw new InvalidOperationException("No open api counter is assigned to host printer due to an invalid LantavoPrinterStatePrinterSpecificOpenApi property.", ex);
            }

            try
            {
                // Before any change, both the server's counter and the printer's counter are
                // written as a record into the printer directory, named by the timestamp ticks as
                // 16 uppercase hex digits plus ".ctr". A failed write is only traced and the reset
                // still goes on.
                LantavoCounterResetTrace info = new LantavoCounterResetTrace
                {
                    Timestamp = DateTime.Now,
                    Action = resetMethod,
                    ControllerValues = _hostPrinterCounter,
                    PrinterValues = hostPrinteroldCounter
                };
                LantavoXmlManager.SerializeInto(Path.Combine(_printerDirectory, info.Timestamp.Ticks.ToString("X16", CultureInfo.InvariantCulture) + ".ctr"), info);
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }

            switch (resetMethod)
            {
                // SetToZero makes the server accept the printer's values: the mismatch error is
                // cleared and the printer counter is merged into _hostPrinterCounter, then written
                // to the counter file under the counter file lock. Unlike CheckOpenApiCounter this
                // writes only the primary file, not the backup.
                case LantavoHostPrinterCounterReset.SetToZero:
                    _hostPrinter.PrinterStateInfo.State.Errors &= ~LantavoPrinterErrors.CounterMismatch;
                    _hostPrinterCounter.Merge(hostPrinteroldCounter, LantavoUpdateMode.ReplaceIfChanged);
                    lock (_counterFileLock)
                    {
                        try
                        {
                            LantavoXmlManager.SerializeInto(_counterFile, _hostPrinterCounter);
                            LantavoTracer.TraceInfo("Successfully reset counters to printer (New counter value: {0}).", _hostPrinterCounter.TotalCounter);
                        }
                        catch (SerializationException ex)
                        {
                            LantavoTracer.TraceException(ex);
                        }
                    }

                    // The cleared error flag lives in the shared printer state, so the clone cache
                    // is reset and listeners are told about a State change.
                    lock (_clonedInstalledPrintersLock)
                    {
                        _clonedInstalledPrinters = null;
                    }

                    OnTargetChanged(new LantavoTargetChangedEventArgs(_hostPrinter.Id, LantavoTargetChangeTypes.State | LantavoTargetChangeTypes.Changed));

                    _sessionManager.AddChangeInfoToAllClients(LantavoChanges.Printer);
                    break;

                // SetToGiven goes the other way and sends the server's stored counter to the host
                // printer through the session manager; local state, cache and events stay
                // untouched here.
                case LantavoHostPrinterCounterReset.SetToGiven:
                    _sessionManager.ExecuteHostPrinterResetCounter(HostPrinter, _hostPrinterCounter);
                    break;

                // Any other enum value throws, after the counter record has already been written.
                default:
                    throw new ArgumentException(LantavoNewToolsPortable.ExceptionFormat("Invalid reset action {0}", resetMethod));
            }
        }

        #endregion


    }
}
