/*
 * Applies status, progress, scan, file size and cost updates to job objects and job files, writing
 * some of them to storage under the database lock and copying them onto the in-memory pending job
 * subsets. It also keeps the history queue of finished jobs: terminal subsets are added, the
 * latest submission per job type is kept as a recall candidate, and items are purged by the
 * history queue settings, after which all clients are told the fixed queues changed. Two release
 * methods clear waiting-reason flags on pending job objects and raise change notifications only
 * when something was affected. Every public method first throws if the manager is disposed or not
 * initialized.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Entity.Core;
using System.Linq;
using De.DorraRo;
using De.DorraRo.Exceptions;
using De.DorraRo.Model;
using De.Lantavo.Persistence;

namespace De.Lantavo.Server.Logic
{
	public sealed partial class LantavoJobManager : ILantavoJobManager, IDisposable
	{
		#region Methods

		[LantavoTraceEntryExit]
		public void StoreClosedJobItem(LantavoJobItem jobItem)
		{
			if (_disposed)
			{
				throw new ObjectDisposedException(GetType().FullName);
			}

			if (!Initialized)
			{
				throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(DorraRoResource.SingletonNotInitialized, GetType().FullName));
			}

			if (jobItem == null)
			{
				throw new ArgumentNullException("jobItem");
			}

			// The item's statuses are moved from opened to waiting before it goes through the
			// cache store, so the stored copy already carries the waiting state.
			jobItem.SetStatusesWaitingFromOpened();
			StoreJobItemViaCache(jobItem, false);
			LantavoTracer.TraceInfo("StoreClosedJobItem done. ID={0}", jobItem.Id);
		}

		public void UpdateJobObjectProgress(long jobObjectId, double progress)
		{
			if (_disposed)
			{
				throw new ObjectDisposedException(GetType().FullName);
			}

			if (!Initialized)
			{
				throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(DorraRoResource.SingletonNotInitialized, GetType().FullName));
			}

            // Progress changes only the pending subset in memory; nothing is written to storage
            // and the database lock is not taken.
            UpdatePendingJobObjectSubset(jobObjectId, x => x.UpdateOverallProgress(progress));
        }

		[LantavoTraceEntryExit]
		public void UpdateJobObjectStatus(long jobObjectId, LantavoProcessingStatuses status, DateTime? finishedAt)
		{
			if (_disposed)
			{
				throw new ObjectDisposedException(GetType().FullName);
			}

			if (!Initialized)
			{
				throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(DorraRoResource.SingletonNotInitialized, GetType().FullName));
			}

			DoUpdateJobObjectStatus(jobObjectId, status, finishedAt);
		}

		[LantavoTraceEntryExit]
		public void UpdateJobObjectStatus(long jobObjectId, Tuple<LantavoProcessingStatuses, DateTime?> statusTuple)
		{
			if (_disposed)
			{
				throw new ObjectDisposedException(GetType().FullName);
			}

			if (!Initialized)
			{
				throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(DorraRoResource.SingletonNotInitialized, GetType().FullName));
			}

			// A null tuple is ignored rather than rejected.
			if (statusTuple != null)
			{
				DoUpdateJobObjectStatus(jobObjectId, statusTuple.Item1, statusTuple.Item2);
			}
		}

		[LantavoTraceEntryExit]
		public void UpdateJobObjectStatus(IEnumerable<Tuple<Int64, Tuple<LantavoProcessingStatuses, DateTime?>>> statusChanges)
		{
			if (_disposed)
			{
				throw new ObjectDisposedException(GetType().FullName);
			}

			if (!Initialized)
			{
				throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(DorraRoResource.SingletonNotInitialized, GetType().FullName));
			}

			// The database lock is held across the whole batch, so other database-locked updates
			// cannot run between entries; the same lock taken again inside DoUpdateJobObjectStatus
			// is re-entered by the same thread. Entries with a null inner tuple are skipped.
			if (statusChanges != null && statusChanges.Any())
			{
				lock (_syncDatabaseAccess)
				{
					foreach (var item in statusChanges)
					{
						if (item.Item2 != null)
						{
							DoUpdateJobObjectStatus(item.Item1, item.Item2.Item1, item.Item2.Item2);
						}
					}
				}
			}
		}

		[LantavoTraceEntryExit]
		public void UpdateScanStatus(long jobFileId, LantavoProcessingStatuses status)
		{
			if (_disposed)
			{
				throw new ObjectDisposedException(GetType().FullName);
			}

			if (!Initialized)
			{
				throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(DorraRoResource.SingletonNotInitialized, GetType().FullName));
			}

			DateTime? currentTime = null;

			// A finish time is stamped, in local time, only when HasOnly accepts the status
			// against the Aborted, Failed and Successful flags; otherwise null is passed and no
			// finish time is set.
			if (status.HasOnly(LantavoProcessingStatuses.Aborted | LantavoProcessingStatuses.Failed | LantavoProcessingStatuses.Successful))
			{
				currentTime = DateTime.Now;
			}

			lock (_syncDatabaseAccess)
			{
				LantavoJobStorage.UpdateScanStatus(jobFileId, status, currentTime);

                // The pending file subset gets the new scan status, and its finish time is only
                // overwritten when one was stamped, so an earlier finish time is never cleared
                // here.
                UpdatePendingJobFileSubset(jobFileId, x =>
                {
                    x.ScanStatus = status;
                    if (currentTime.HasValue)
                    {
                        x.ScanFinishedAt = currentTime;
                    }
                });
            }
        }

		[LantavoTraceEntryExit]
		public void UpdateScanFileSize(long jobFileId, long fileSize)
		{
			if (_disposed)
			{
				throw new ObjectDisposedException(GetType().FullName);
			}

			if (!Initialized)
			{
				throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(DorraRoResource.SingletonNotInitialized, GetType().FullName));
			}

			lock (_syncDatabaseAccess)
			{
                LantavoJobStorage.UpdateScanFileSize(jobFileId, fileSize);
            }
        }

		[LantavoTraceEntryExit]
		public void UpdateJobObjectCostTrackingData(long jobObjectId, LantavoCostTrackingData costTrackingData)
		{
			if (_disposed)
			{
				throw new ObjectDisposedException(GetType().FullName);
			}

			if (!Initialized)
			{
				throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(DorraRoResource.SingletonNotInitialized, GetType().FullName));
			}

			lock (_syncDatabaseAccess)
			{
				LantavoJobStorage.UpdateCostTrackingData(jobObjectId, costTrackingData);
			}
		}

		private void DoUpdateJobObjectStatus(long jobObjectId, LantavoProcessingStatuses status, DateTime? finishedAt)
		{
			lock (_syncDatabaseAccess)
			{
				// Only statuses sharing a flag with Aborted, AbortRequested, History or System are
				// written to storage; for example Aborted is persisted, while a status with none
				// of these flags only changes the pending subset.
				if ((LantavoProcessingStatuses.Aborted | LantavoProcessingStatuses.AbortRequested | LantavoProcessingStatuses.History | LantavoProcessingStatuses.System).HasAny(status))
				{
					LantavoJobStorage.UpdateStatus(jobObjectId, status, finishedAt);
				}

                UpdatePendingJobObjectSubset(jobObjectId, x =>
                {
                    x.Status = status;
                    // A given finish time also resets the object's overall progress to 0.
                    if (finishedAt.HasValue)
                    {
                        x.FinishedAt = finishedAt;
                        x.UpdateOverallProgress(0);
                    }
                });
			}
		}

		/// <summary>
		/// Holds a single-entry cache of the last stored file detail, replaced on each call.
		/// </summary>
		private void SetLastStoredFileDetail(LantavoFileDetail fileDetail)
		{
			_lastStoredFileDetail = fileDetail;
		}

		private LantavoFileDetail GetLastStoredFileDetailByHashCode(string fileFingerprint)
		{
			// A hit needs an exact string match of the fingerprint; an empty cache or any other
			// fingerprint returns null.
			if (_lastStoredFileDetail != null && _lastStoredFileDetail.HashCode == fileFingerprint)
			{
				return _lastStoredFileDetail;
			}
			return null;
		}

		[LantavoTraceEntryExit]
		private void InitializeJobHistoryQueue(List<LantavoJobItem> historyJobItems)
		{
			lock (_syncJobHistoryQueue)
			{
				// Null items are skipped; the notification below is sent even when nothing was
				// added.
				foreach (var historyJobItem in historyJobItems)
				{
					if (historyJobItem != null)
					{
						_jobHistoryQueue.Add(new LantavoHistoryQueueItem(new LantavoJobItemSubset(historyJobItem)));
					}
				}
			}

			InformFinishedJobsChanged();
		}

		private void InformFinishedJobsChanged()
		{
		    // The cached clone of finished jobs is dropped under its own lock before all clients
		    // receive the AllFixedQueues change.
		    lock (_syncClonedAllFinishedJobs)
		    {
		        _clonedAllFinishedJobs = null;
            }
			_sessionManager.AddChangeInfoToAllClients(LantavoChanges.AllFixedQueues);
		}

		private void AddFinishedJobsToHistoryQueue(IEnumerable<LantavoJobItemSubset> removedPendingJobItemSubsets)
		{
			var itemsAdded = false;

			var itemsToDelete = new List<LantavoHistoryQueueItem>();

			// Only non-null subsets whose statuses pass HasOnly for Aborted, Successful and Failed
			// enter the history queue; any other removed pending subset is left out.
			foreach (var jobItemSubset in removedPendingJobItemSubsets.Where(j => j != null && j.GetStatuses().HasOnly(LantavoProcessingStatuses.Aborted | LantavoProcessingStatuses.Successful | LantavoProcessingStatuses.Failed)))
			{
				var toAdd = new LantavoHistoryQueueItem(jobItemSubset);

				lock (_syncJobHistoryQueue)
				{
					_jobHistoryQueue.Add(toAdd);
				}

				itemsAdded = true;
				// Each added job is offered as a recall candidate before the purge list is built,
				// so a newly added job can protect itself from being deleted in the same call.
				SaveJobForRecall(jobItemSubset);
			}

			itemsToDelete.AddRange(CalculateHistoryQueueItemsToDelete());

			lock(_syncJobsForRecall)
			{
				// Any purge candidate whose id matches a current recall candidate is kept, so the
				// latest job per type stays available.
				itemsToDelete.RemoveAll(x => _jobsForRecall.Values.Any(y => y.Id == x.JobItemSubset.Id));
			}

			if (itemsToDelete.Any())
			{
				// The three purge criteria can pick the same item more than once, so ids are made
				// distinct; a deletion also sets itemsAdded so a single notification covers both
				// changes.
				DeleteJobs(itemsToDelete.Select(x => x.JobItemSubset.Id).Distinct());
				itemsAdded = true;
			}
			if (itemsAdded)
			{
				InformFinishedJobsChanged();
			}
		}

		private void SaveJobForRecall(LantavoJobItemSubset jobItemSubset)
		{
			lock (_syncJobsForRecall)
			{
				// Only jobs whose creator type has the Clean flag and whose job type shares a flag
				// with All minus UserCoverPageCreation become candidates.
				if (jobItemSubset.JobCreatorType.HasFlag(LantavoClientTypes.Clean) && jobItemSubset.JobType.HasAny(LantavoJobTypes.All & ~LantavoJobTypes.UserCoverPageCreation))
				{
					LantavoJobItemSubset lastJobItemSubset = null;
					if (_jobsForRecall.TryGetValue(jobItemSubset.JobType, out lastJobItemSubset))
					{
						// Per job type the later LastSubmittedAt wins; on an equal timestamp the
						// existing entry stays.
						if (lastJobItemSubset.LastSubmittedAt < jobItemSubset.LastSubmittedAt)
						{
							_jobsForRecall[jobItemSubset.JobType] = jobItemSubset;
						}
					}
					else
					{
						_jobsForRecall[jobItemSubset.JobType] = jobItemSubset;
					}
				}
			}
		}

		/// <summary>
		/// Runs the same purge as AddFinishedJobsToHistoryQueue without adding items, and notifies
		/// only if something was deleted.
		/// </summary>
		private void CheckAndDeleteHistoryQueueItems()
		{
			var itemsDeleted = false;

			var itemsToDelete = new List<LantavoHistoryQueueItem>();

			itemsToDelete.AddRange(CalculateHistoryQueueItemsToDelete());

			lock (_syncJobsForRecall)
			{
				itemsToDelete.RemoveAll(x => _jobsForRecall.Values.Any(y => y.Id == x.JobItemSubset.Id));
			}

			if (itemsToDelete.Any())
			{
				DeleteJobs(itemsToDelete.Select(x => x.JobItemSubset.Id).Distinct());
				itemsDeleted = true;
			}

			if (itemsDeleted)
			{
				InformFinishedJobsChanged();
			}
		}

		private void CheckAndDeleteStoredJobItems()
		{
			var itemsDeleted = false;

			var itemsToDelete = new List<LantavoJobItemSubset>();

			lock (_syncStoredQueue)
			{
				// With secure file shredding on, every stored job is selected for deletion;
				// otherwise nothing is.
				if (_serverSetting.SystemSetting.HistoryQueueSetting.SecureFileShredding)
				{
					itemsToDelete.AddRange(_storedQueue);
				}
			}

			if (itemsToDelete.Any())
			{
				DeleteJobs(itemsToDelete.Select(x => x.Id).Distinct());
				itemsDeleted = true;
			}

			if (itemsDeleted)
			{
				InformStoredJobsChanged();
			}
		}

		/// <summary>
		/// Collects purge candidates under the history lock without removing them; the result can
		/// hold duplicates when criteria overlap.
		/// </summary>
		private IEnumerable<LantavoHistoryQueueItem> CalculateHistoryQueueItemsToDelete()
		{
			var itemsDeleted = new List<LantavoHistoryQueueItem>();

			lock (_syncJobHistoryQueue)
			{
				if (_serverSetting.SystemSetting.HistoryQueueSetting.SecureFileShredding)
				{
					itemsDeleted.AddRange(_jobHistoryQueue);
				}

				if (_serverSetting.SystemSetting.HistoryQueueSetting.PurgeByJobCountEnabled)
				{
					// With job-count purging on, the count criterion selects items against
					// MaximumNumberOfJobs.
					var itemsByCount = ItemsToDeleteByCountCriteria(_jobHistoryQueue, _serverSetting.SystemSetting.HistoryQueueSetting.MaximumNumberOfJobs);

					itemsDeleted.AddRange(itemsByCount);
				}

				// A QueueSize below 0 applies no size criterion.
				if (_serverSetting.SystemSetting.HistoryQueueSetting.QueueSize == 0)
				{
					// no queue
					itemsDeleted.AddRange(_jobHistoryQueue);
				}
				else if (_serverSetting.SystemSetting.HistoryQueueSetting.QueueSize > 0)
				{
					// QueueSize is in gigabytes and is widened to long before multiplying, e.g. 2
					// gives 2 × 1024³ = 2147483648 bytes, which would overflow an int.
					var queueSize = Convert.ToInt64(_serverSetting.SystemSetting.HistoryQueueSetting.QueueSize) * 1024 * 1024 * 1024;

					var itemsBySize = ItemsToDeleteBySizeCriteria(_jobHistoryQueue, queueSize);

					itemsDeleted.AddRange(itemsBySize);
				}
			}

			return itemsDeleted;
		}

		private void UserAccountingManager_SettingChanged(object sender, EventArgs e)
		{
			// Exceptions are traced and swallowed so a failure here does not reach the code
			// raising the settings event.
			try
			{
				AdjustWaitingForInsecurePrintForAllPendingJobs();
			}
			catch (Exception ex)
			{
				LantavoTracer.TraceException(ex);
			}
		}

		private void HistoryQueueSetting_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			try
			{
				// History purge, stored-job purge and quota check run in this order; an exception
				// in one skips the later ones.
				CheckAndDeleteHistoryQueueItems();
				CheckAndDeleteStoredJobItems();
				CheckStoredJobsQuota();
			}
			catch (Exception ex)
			{
				LantavoTracer.TraceException(ex);
			}
		}

		#endregion

		[LantavoTraceEntryExit]
		public void ReleasePendingJobsWithSecurityToken(string securityToken, IEnumerable<long> jobItemIds)
		{
			if (_disposed)
			{
				throw new ObjectDisposedException(GetType().FullName);
			}

			if (!Initialized)
			{
				throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(DorraRoResource.SingletonNotInitialized, GetType().FullName));
			}

			if (jobItemIds == null || !jobItemIds.Any())
			{
				return;
			}

			var affectedJobObjectSubsetsCount = 0;

			lock (_syncPendingJobs)
			{
				// A job matches only in security-token mode with an equal token and an id in the
				// given list.
				foreach(var jobItemSubset in _pendingJobs.Where(x => x.SecurePrintingMode == LantavoSecurePrintingMode.WithSecurityToken && x.SecurePrintingToken == securityToken && jobItemIds.Contains(x.Id)))
				{
					var affectedJobObjectSubsets = jobItemSubset.JobFileSubsets.SelectMany(jf => jf.JobPageSubsets.SelectMany(jp => jp.JobAreaSubsets.SelectMany(ja => ja.JobPanelSubsets.SelectMany(jq => jq.JobObjectSubsets)))).ToList();
					// Only objects that actually waited for security release are counted, though
					// the flag is cleared on all of them; with a count of 0 no notification is
					// sent.
					affectedJobObjectSubsetsCount += affectedJobObjectSubsets.Count(jo => jo.WaitingReason.HasFlag(LantavoWaitingReasons.WaitingForSecurityRelease));

					affectedJobObjectSubsets.ForEach(jo =>
						{
							jo.WaitingReason &= ~LantavoWaitingReasons.WaitingForSecurityRelease;
						});
				}
			}

			if (affectedJobObjectSubsetsCount > 0)
			{
				InformPendingJobsChange();
				OnPendingJobsWaitingReasonsChanged();
			}
		}

		[LantavoTraceEntryExit]
		public void ReleaseJobHoldWithWastage(IEnumerable<long> jobItemIds)
		{
			if (_disposed)
			{
				throw new ObjectDisposedException(GetType().FullName);
			}

			if (!Initialized)
			{
				throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(DorraRoResource.SingletonNotInitialized, GetType().FullName));
			}

			if (jobItemIds == null || !jobItemIds.Any())
			{
				return;
			}

			// Stored items are updated first: every area ignores wastage and gets an
			// ImageEnhancement of -1; ids not found are skipped.
			lock (_syncDatabaseAccess)
			{
				foreach (var item in jobItemIds)
				{
					var jobItem = LantavoJobStorage.RetrieveJobItemById(item);
					if (jobItem != null)
					{
						foreach (var jobArea in jobItem.AllJobAreas())
						{
							jobArea.IgnoreWastage = true;
							jobArea.ImageEnhancement = -1;
						}

						try
						{
							// A storage failure is rethrown as LantavoStorageException, which
							// stops the loop; items stored earlier keep their changes and the
							// pending subsets are then not updated.
							LantavoJobStorage.StoreJobItemViaCache(jobItem);
						}
						catch (InvalidOperationException ex)
						{
							throw new LantavoStorageException(ex);
						}
						catch (UpdateException ex)
						{
							throw new LantavoStorageException(ex);
						}
					}
				}
			}

			var affectedJobObjectSubsetsCount = 0;

			// The pending subsets are updated under their own lock after the database lock is
			// released, so the two are never held together.
			lock (_syncPendingJobs)
			{
				foreach (var pendingJobSubset in _pendingJobs.Where(x => jobItemIds.Contains(x.Id)))
				{
					var affectedJobObjectSubsets = pendingJobSubset.JobFileSubsets.SelectMany(jf => jf.JobPageSubsets.SelectMany(jp => jp.JobAreaSubsets.SelectMany(ja => ja.JobPanelSubsets.SelectMany(jq => jq.JobObjectSubsets)))).ToList();

					affectedJobObjectSubsets.ForEach(jo =>
					{
						jo.WaitingReason &= ~LantavoWaitingReasons.SuspendedDueToCosts;
						// Every job object is counted whether or not it had the flag, so
						// notifications fire whenever a matching pending job has at least one
						// object.
						affectedJobObjectSubsetsCount++;
					});
				}
			}

			if (affectedJobObjectSubsetsCount > 0)
			{
				InformPendingJobsChange();
				OnPendingJobsWaitingReasonsChanged();
			}
		}
    }
}
