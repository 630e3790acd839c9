/*
 * Estimates how long a job item will take to print, and keeps the waiting-reason flags current on
 * job item subsets and the pending-job queue. CalculatePrintingTime turns the printable panels'
 * objects into print objects, then builds print tasks and a print set and asks that set for its
 * printing time. AdjustWaitingReasons first re-checks the printer-related flags for each target
 * the subset uses, then adds secure-print flags according to the subset's mode. The two
 * AllPendingJobs methods walk _pendingJobs while holding _syncPendingJobs and recompute the
 * secure-print flags. They raise the change notifications after the lock is released, and only
 * when their count is nonzero.
 */
using System;
using System.Collections.Generic;

using System.Linq;

namespace De.Lantavo.Server.Logic
{
    using De.DorraRo;
    using De.DorraRo.Exceptions;
    using De.DorraRo.Model;
    using De.DalnoVel;
    using Ninject;
    using Printer;


    /// <summary>
    /// Represents a job manager on LANTAVO server database-based.
    /// </summary>
    public sealed partial class LantavoJobManager : ILantavoJobManager, IDisposable
    {
        /// <summary>
        /// Calculate printing time for job item.
        /// </summary>
        /// <param name="jobItem">Job item to calculate printing time for.</param>
        private TimeSpan CalculatePrintingTime(LantavoJobItem jobItem)
        {
            // Starts as a zero duration, which is what the method returns when any step below
            // throws.
            TimeSpan result = new TimeSpan();

            // Every exception is traced and swallowed, so callers get zero instead of an error;
            // for example, First() throws on an item with no job areas.
            try
            {
                LantavoHostPrinterSetting hostPrinterSetting = _serverSetting.SystemSetting.HostPrinterSetting;

                IEnumerable<LantavoJobArea> jobAreas = jobItem.JobPages.SelectMany(jp => jp.JobAreas);

                // The printer is looked up from the first area's target alone, and every area is
                // then timed against that one printer.
                LantavoInstalledPrinter installedPrinter = _targetManager.InstalledPrinters.FirstOrDefault(x => x.Id == jobAreas.First().TargetId);

                // Only panels that pass IsPrintable for the host printer setting contribute
                // objects to the estimate.
                var jobPanels = jobAreas.SelectMany(ja => ja.JobPanels).Where(jq => jq.IsPrintable(hostPrinterSetting));

                List<LantavoPrintObject> printObjects = new List<LantavoPrintObject>();

                foreach (LantavoJobObject jobObject in jobPanels.SelectMany(jp => jp.JobObjects))
                {
                    // CreatePrintObject can return null; such job objects are left out, which also
                    // lowers the object count passed to CreatePrintSet.
                    LantavoPrintObject printObject = LantavoEngineJobManagerStatic.CreatePrintObject(jobObject, jobObject.JobPanel, installedPrinter, hostPrinterSetting);

                    if (printObject != null)
                    {
                        // The media print mode version path is set before the object is added, so
                        // every collected print object carries one.
                        printObject.MediaPrintModeVersionPath = _mediaManager.GetMediaPrintModeVersionPath(jobObject);
                        printObjects.Add(printObject);
                    }
                }

                // The host limit applies only when it is positive and smaller. Example: printer
                // maximum Y of 3000 and host limit 2500 gives 2500; a host limit of 0 keeps 3000.
                double maximumImageLength = installedPrinter.MaximumSize.Y;
                if (_serverSetting.SystemSetting.HostPrinterSetting.MaximumImageLength > 0)
                    maximumImageLength = Math.Min(maximumImageLength, _serverSetting.SystemSetting.HostPrinterSetting.MaximumImageLength);

                // Print tasks are built using the capped image length, wrapped into a print set
                // for this printer, and the set's PrintingTime for that printer is the result.
                result = LantavoEngineJobManagerStatic.CreatePrintSet(
                    LantavoEngineJobManagerStatic.CreatePrintTasks(printObjects, jobItem, maximumImageLength, _serverSetting.SystemSetting.WorkflowSetting),
                    jobItem,
                    installedPrinter.Id,
                    printObjects.Count(),
                    _serverSetting.SystemSetting.WorkflowSetting).PrintingTime(installedPrinter);
            }
            catch (Exception e)
            {
                LantavoTracer.TraceException(e);
            }

            return result;
        }

        /// <summary>
        /// Adjust waiting reasons for given jobitemsubset
        /// </summary>
        /// <param name="jobItemSubset">JobItemSubset with outdated waiting reasons</param>
        /// <returns>Count of adjusted waiting reasons</returns>
        private int AdjustWaitingReasons(LantavoJobItemSubset jobItemSubset)
        {
            // Counts only the printer-related adjustments; the secure-print flags added further
            // down do not increase it.
            int result = 0;
            // Each target is processed once. Example: areas on targets 5, 5 and 7 lead to two
            // calls of the static overload.
            foreach (long targetId in jobItemSubset.AllJobAreaSubsets().Select(x => x.TargetId).Distinct())
            {
                // The as cast yields null when the target is not an installed printer; the static
                // overload then matches areas by targetId instead.
                LantavoInstalledPrinter installedPrinter = _targetManager.GetTarget(targetId) as LantavoInstalledPrinter;
                LantavoTargetChangeTypes lantavoTargetChangeTypes = LantavoTargetChangeTypes.InstalledPrinters;
                result += AdjustWaitingReasons(jobItemSubset, installedPrinter, lantavoTargetChangeTypes, targetId);
            }

            // Flattens every object in the subset regardless of target or status, unlike the
            // static overload, which skips printed objects.
            var jobObjectSubsets = jobItemSubset.JobFileSubsets.SelectMany(
                 jf => jf.JobPageSubsets.SelectMany(
                     jp => jp.JobAreaSubsets.SelectMany(
                         ja => ja.JobPanelSubsets.SelectMany(
                             jq => jq.JobObjectSubsets
                             ))))
            .ToList();

            // The secure-print flags are only ORed in here and are never cleared; clearing happens
            // in the AllPendingJobs methods.
            switch (jobItemSubset.SecurePrintingMode)
            {
                case LantavoSecurePrintingMode.None:
                    // With no secure mode, objects are blocked by policy only while user
                    // accounting enforces secured printing.
                    if (_userAccountingManager.EnforceSecuredPrint)
                    {
                        jobObjectSubsets.ForEach(jo =>
                            {
                                jo.WaitingReason |= LantavoWaitingReasons.WaitingReasonSecurePrintPolicyProhibit;
                            });
                    }
                    break;
                case LantavoSecurePrintingMode.User:
                    jobObjectSubsets.ForEach(jo =>
                        {
                            jo.WaitingReason |= LantavoWaitingReasons.WaitingReasonSecurePrintUser;
                        });
                    break;
                case LantavoSecurePrintingMode.PinFurIndex:
                    // Tri-state result: true adds nothing, false marks the objects as not
                    // expected, and null (no check possible) marks them as policy-prohibited.
                    bool? authenticationResult = CheckUserAuthentication(jobItemSubset.UserSid, jobItemSubset.JobOwner);
                    if (authenticationResult == false)
                    {
                        jobObjectSubsets.ForEach(jo =>
                        {
                            jo.WaitingReason |= LantavoWaitingReasons.WaitingReasonSecurePrintNotExpected;
                        });
                    }
                    else if (!authenticationResult.HasValue)
                    {
                        jobObjectSubsets.ForEach(jo =>
                        {
                            jo.WaitingReason |= LantavoWaitingReasons.WaitingReasonSecurePrintPolicyProhibit;
                        });
                    }
                    break;
                case LantavoSecurePrintingMode.WithSecurityToken:
                    // Held until ReleasePendingJobsWithSecurityToken is called with its token.
                    jobObjectSubsets.ForEach(jo =>
                        {
                            jo.WaitingReason |= LantavoWaitingReasons.WaitingForSecurityRelease;
                        });
                    break;
                // Any other mode keeps the flags exactly as the printer pass left them.
                default: break;
            }

            return result;
        }

        /// <summary>
        /// Adjust waiting reasons for given jobItemSubset and installedPrinter
        /// </summary>
        /// <param name="jobItemSubset">JobItemSubset which may have outdated waiting reasons</param>
        /// <param name="printer">InstalledPrinter to check waiting reason for, may be null</param>
        /// <param name="changeType">change type the InstalledPrinter was affected from</param>
        /// <param name="targetId">TargetId of not installed printer</param>
        /// <returns>Count of adjusted waiting reasons.</returns>
        private static int AdjustWaitingReasons(LantavoJobItemSubset jobItemSubset, LantavoInstalledPrinter printer, LantavoTargetChangeTypes changeType, long targetId)
        {
            // The matching rule is plain equality of area target id and printer id.
            Func<long, long, bool> contains = (long tid, long pid) => tid == pid;
            // When no installed printer was found, the raw target id is used so that areas on that
            // target are still matched.
            long printerId = printer != null ? printer.Id : targetId;
            // Selects objects in areas on this target that are not yet Printed; ToList fixes the
            // set before the flags are changed.
            var result = jobItemSubset.JobFileSubsets.SelectMany(
                         jf => jf.JobPageSubsets.SelectMany(
                             jp => jp.JobAreaSubsets.Where(
                                 ja => contains(ja.TargetId, printerId)).SelectMany(
                                     ja => ja.JobPanelSubsets.SelectMany(
                                         jq => jq.JobObjectSubsets.Where(
                                             jo => jo.Status != LantavoProcessingStatuses.Printed))))).ToList();

            // Replaces each flag set with CheckWaitingReasons' result, so the returned count is
            // the number of objects visited, not the number whose flags changed.
            result.ForEach(jo => jo.WaitingReason = SelbeVikExtensions.CheckWaitingReasons(jo.WaitingReason, printer, changeType));
            return result.Count;
        }
        
        /// <summary>
        /// Adjust waiting reasons for CheckTouchUserAuthentication
        /// </summary>
        private void AdjustWaitingForUserAuthenticationForAllPendingJobs()
        {
            int adjustCount = 0;

            // Reading and changing the pending jobs happen under one lock; the notifications run
            // after it is released.
            lock (_syncPendingJobs)
            {
                // ToList takes a snapshot of the matching subsets before the ForEach runs.
                _pendingJobs.Where(x => x.SecurePrintingMode == LantavoSecurePrintingMode.PinFurIndex).ToList().ForEach(jobItemSubset =>
                {
                    var jobObjectSubsets = jobItemSubset.JobFileSubsets.SelectMany(
                        jf => jf.JobPageSubsets.SelectMany(
                            jp => jp.JobAreaSubsets.SelectMany(
                                ja => ja.JobPanelSubsets.SelectMany(
                                    jq => jq.JobObjectSubsets
                                    ))))
                    .ToList();

                    bool? authenticationResult = CheckUserAuthentication(jobItemSubset.UserSid, jobItemSubset.JobOwner);
                    // Authenticated: both secure-print flags are cleared, and each object that had
                    // a flag counts once per cleared flag.
                    if (authenticationResult == true)
                    {
                        adjustCount += jobObjectSubsets.Count(jo => jo.WaitingReason.HasFlag(LantavoWaitingReasons.WaitingReasonSecurePrintPolicyProhibit));
                        jobObjectSubsets.ForEach(jo => jo.WaitingReason = jo.WaitingReason & ~LantavoWaitingReasons.WaitingReasonSecurePrintPolicyProhibit);
                        
                        adjustCount += jobObjectSubsets.Count(jo => jo.WaitingReason.HasFlag(LantavoWaitingReasons.WaitingReasonSecurePrintNotExpected));
                        jobObjectSubsets.ForEach(jo => jo.WaitingReason = jo.WaitingReason & ~LantavoWaitingReasons.WaitingReasonSecurePrintNotExpected);
                    }
                    else if (authenticationResult == false)
                    { 
                        // Not authenticated: the count covers objects gaining NotExpected plus
                        // objects losing PolicyProhibit, so the two flags never remain set
                        // together.
                        adjustCount += jobObjectSubsets.Count(jo => !jo.WaitingReason.HasFlag(LantavoWaitingReasons.WaitingReasonSecurePrintNotExpected));
                        jobObjectSubsets.ForEach(jo => jo.WaitingReason |= LantavoWaitingReasons.WaitingReasonSecurePrintNotExpected);

                        adjustCount += jobObjectSubsets.Count(jo => jo.WaitingReason.HasFlag(LantavoWaitingReasons.WaitingReasonSecurePrintPolicyProhibit));
                        jobObjectSubsets.ForEach(jo => jo.WaitingReason = jo.WaitingReason & ~LantavoWaitingReasons.WaitingReasonSecurePrintPolicyProhibit);
                    }
                    else
                    {
                        // Undetermined: the reverse of the false case, with NotExpected cleared
                        // and PolicyProhibit set, and both changes counted.
                        adjustCount += jobObjectSubsets.Count(jo => jo.WaitingReason.HasFlag(LantavoWaitingReasons.WaitingReasonSecurePrintNotExpected));
                        jobObjectSubsets.ForEach(jo => jo.WaitingReason = jo.WaitingReason & ~LantavoWaitingReasons.WaitingReasonSecurePrintNotExpected );

                        adjustCount += jobObjectSubsets.Count(jo => !jo.WaitingReason.HasFlag(LantavoWaitingReasons.WaitingReasonSecurePrintPolicyProhibit));
                        jobObjectSubsets.ForEach(jo => jo.WaitingReason |= LantavoWaitingReasons.WaitingReasonSecurePrintPolicyProhibit );
                    }
                });
            }

            // Listeners are only notified when at least one flag was counted as adjusted.
            if (adjustCount > 0)
            {
                // InformPendingJobsChange runs before the waiting-reasons event, in both
                // AllPendingJobs methods.
                InformPendingJobsChange();
                OnPendingJobsWaitingReasonsChanged();
            }
        }

        private bool? CheckUserAuthentication(string userSid, string userName)
        {
            // A SID of "-1" is looked up by display name only when the static system setting
            // allows it; otherwise the result is null, which callers treat as policy-prohibited.
            if (userSid == "-1")
            {
                return _serverSetting.SystemSettingStatic.SetSecurePrintingModeToRequireUserForUnauthenticatedUser
                    ? CheckTouchUserAuthenticationByName(userName)
                    : (bool?)null;
            }

            // For any other SID the answer is always true or false, never null.
            return CheckTouchUserAuthenticationBySid(userSid);
        }

        private bool CheckTouchUserAuthenticationBySid(string userSid)
        {
            bool result;
            try
            {
                var clients = _sessionManager.GetClientsByType(LantavoClientTypes.Native);
                // SingleOrDefault gives null when there are no Native clients, which makes the
                // result false; with more than one client it throws InvalidOperationException,
                // which is caught below.
                var client = clients.SingleOrDefault();

                // Matches when any authentication on that single client has a non-null User with
                // exactly this SID.
                result = client != null &&
                    client.Authentications.Any(x => x.User != null && x.User.Sid == userSid);
            }
            catch (InvalidOperationException)
            {
                LantavoTracer.TraceError("More than one touch client connected");
                result = false;
            }

            // Logs the looked-up SID and the result, including the false result after the
            // multiple-client error.
            LantavoTracer.TraceInfo(string.Format("Find '{0}': {1}", userSid, result));
            return result;
        }

        private bool CheckTouchUserAuthenticationByName(string userName)
        {
            bool result;

            try
            {
                var clients = _sessionManager.GetClientsByType(LantavoClientTypes.Native);
                // Handles zero and multiple Native clients the same way as the SID lookup.
                var client = clients.SingleOrDefault();

                result = client != null &&
                    client.Authentications.Any(x => x.User != null && x.User.DisplayName.Equals(userName, StringComparison.OrdinalIgnoreCase));
            }
            catch (InvalidOperationException)
            {
                LantavoTracer.TraceError("More than one touch client connected");
                result = false;
            }

            LantavoTracer.TraceInfo(string.Format("Find '{0}': {1}", userName, result));
            return result;
        }

        private void AdjustWaitingForInsecurePrintForAllPendingJobs()
        {
            int adjustCount = 0;

            lock (_syncPendingJobs)
            {
                // Only subsets without a secure printing mode are affected, because enforcement
                // only changes their flags.
                _pendingJobs.Where(x => x.SecurePrintingMode == LantavoSecurePrintingMode.None).ToList().ForEach(jobItemSubset =>
                {
                    var jobObjectSubsets = jobItemSubset.JobFileSubsets.SelectMany(
                        jf => jf.JobPageSubsets.SelectMany(
                            jp => jp.JobAreaSubsets.SelectMany(
                                ja => ja.JobPanelSubsets.SelectMany(
                                    jq => jq.JobObjectSubsets
                                    ))))
                    .ToList();

                    // Enforcement on sets PolicyProhibit on every object of these subsets;
                    // enforcement off clears it.
                    if (_userAccountingManager.EnforceSecuredPrint)
                    {
                        // The count is of objects that carry WaitingReasonUnknown, not of flags
                        // changed, so notifications depend on that flag being present.
                        adjustCount += jobObjectSubsets.Count(jo => jo.WaitingReason.HasFlag(LantavoWaitingReasons.WaitingReasonUnknown));
                        jobObjectSubsets.ForEach(jo => jo.WaitingReason |= LantavoWaitingReasons.WaitingReasonSecurePrintPolicyProhibit);
                    }
                    else
                    {
                        // Uses the same WaitingReasonUnknown count as the enforced branch,
                        // although this branch clears PolicyProhibit.
                        adjustCount += jobObjectSubsets.Count(jo => jo.WaitingReason.HasFlag(LantavoWaitingReasons.WaitingReasonUnknown));
                        jobObjectSubsets.ForEach(jo => jo.WaitingReason = jo.WaitingReason & ~LantavoWaitingReasons.WaitingReasonSecurePrintPolicyProhibit);
                    }
                });
            }

            if (adjustCount > 0)
            {
                InformPendingJobsChange();
                OnPendingJobsWaitingReasonsChanged();
            }
        }
    }
}
