using De.DorraRo;
using De.DorraRo.Exceptions;
using De.DorraRo.Model;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Entity.Core;
using System.Data.Entity.Core.Metadata.Edm;
using System.Data.Entity.Core.Objects;
using System.Data.Entity.Validation;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;

namespace De.Lantavo.Persistence
{
    /// <summary>
    /// Provides all functionality for storing a job.
    /// In addition this class provides the only instance of a LantavoJobStorageCache.
    /// </summary>
    public static class LantavoJobStorage
    {
        #region Static members

        private static readonly LantavoJobStorageCache _jobStorageCache = new LantavoJobStorageCache();
        /// <summary>
        /// A single static queue serves the whole process. All database writes from the cache go
        /// through it.
        /// </summary>
        private static readonly ConcurrentQueue<LantavoJobStorageTasksQueueItem> _databaseTasksQueue = new ConcurrentQueue<LantavoJobStorageTasksQueueItem>(); // The database tasks should be executed sequentially without overlapping.
        private static readonly LantavoTaskExecutionHelper _executorDequeueDatabaseTasks = new LantavoTaskExecutionHelper("JobStorage-DequeueDatabaseTasks").SetWorker(DequeueDatabaseTasksViaExecutionHelperAsync);

        private static readonly string _exceptionsLogFilePath;

        #endregion

        #region Constructors and Destructors

        static LantavoJobStorage()
        {
            // The exceptions log sits beside the first trace file and is deleted at startup, so it
            // only holds exceptions from the current process.
            var tracePath = LantavoTracer.TraceFilePaths?.FirstOrDefault();
            if (tracePath != null)
            {
                _exceptionsLogFilePath = LantavoTracer.GetAdjustedFileName(tracePath, "JobStorageExceptions");
                var fileNameIsDirectory = false;
                LantavoTracer.DeleteLogFile(_exceptionsLogFilePath, fileNameIsDirectory);
            }
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// True if database is initialized and ready to be used.
        /// </summary>
        public static bool DatabaseInitialized
        {
            get;
            set;
        }

        /// <summary>
        /// Provides functionality like obfuscation.
        /// </summary>
        public static ILantavoProviders Providers
        {
            get;
            set;
        }

        #endregion

        #region Methods directly delegating to cache

        /// <summary>
        /// Removes a list of jobItems from the cache.
        /// </summary>
        /// <param name="jobItemIds">IDs of those JobItems to remove.</param>
        /// <param name="allExceptSpecified">Boolean that indicates whether all job items entries except the found JobItems should be removed or only the found jobItems.</param>
        public static void RemoveJobItemsFromCache(IEnumerable<Int64> jobItemIds, Boolean allExceptSpecified)
        {
            _jobStorageCache.RemoveJobItemsFromCache(jobItemIds, allExceptSpecified);
        }
        #endregion
        #region

        /// <summary>
        /// Stores a job item, evading the cache.
        /// The directly given <c>jobItem</c> might be merged with an already stored <c>LantavoJobItem</c> having the same ID as the given <c>jobItem</c>.
        /// </summary>
        /// <param name="jobItem"></param>
        [LantavoTraceEntryExit]
        public static void StoreJobItemEvadingCache(LantavoJobItem jobItem)
        {
            if (jobItem == null)
            {
                throw new ArgumentNullException(nameof(jobItem));
            }

            StoreEntity<LantavoJobItem, Int64>(jobItem);
        }

        /// <summary>
        /// Stores a job item via cache.
        /// This method stores nothing into the database.
        /// </summary>
        /// <param name="jobItem">JobItem to store.</param>
        [LantavoTraceEntryExit]
        public static void StoreJobItemViaCache(LantavoJobItem jobItem)
        {
            if (jobItem == null)
            {
                throw new ArgumentNullException(nameof(jobItem));
            }

            StoreCacheEntity<LantavoJobItem>(cache => cache.LantavoJobItems, jobItem.AdjustOrderIndexes());
        }

        /// <summary>
        /// Retrieves a <c>LantavoJobItem</c> by ID.
        /// The retrieved <c>LantavoJobItem</c> will have been reordered if its <c>PrintQualitySetting</c> specifies this.
        /// </summary>
        /// <param name="jobItemId"></param>
        /// <returns></returns>
        [LantavoTraceEntryExit]
        public static LantavoJobItem RetrieveJobItemById(Int64 jobItemId)
        {
            var jobItem = RetrieveCacheEntity<LantavoJobItem>(cache => cache.LantavoJobItems, jobItemId).Reorder();
            jobItem?.SetProvidersRecursively(Providers);
            return jobItem;
        }

        /// <summary>
        /// Retrieve all <c>LantavoJobItem</c>s according to a predicate.
        /// All retrieved <c>LantavoJobItem</c>s will have been reordered if their <c>PrintQualitySetting</c> specifies this.
        /// </summary>
        /// <param name="orderDescendingByDate">Orders the retrieved entities by descending <c>LastSubmittedAt</c> if <c>true</c>,
        /// by ascending <c>LastSubmittedAt</c> if <c>false</c> or not at all if <c>null</c>.</param>
        /// <param name="predicate"></param>
        /// <returns></returns>
        [LantavoTraceEntryExit]
        public static IEnumerable<LantavoJobItem> RetrieveJobItemsForJobQueue(Boolean? orderDescendingByDate, Expression<Func<LantavoJobItem, Boolean>> predicate)
		{
			if (predicate == null)
			{
				throw new ArgumentNullException(nameof(predicate));
			}

            Func<LantavoJobDefinitionContext, IQueryable<LantavoJobItem>> queryJobQueueItems = context =>
            {
                // This sets a 180-second command timeout, because the deep Include chain below
                // produces a large join query.
                context.Database.CommandTimeout = 180;

                // AsNoTracking is used because the result is never saved through this context. The
                // object graph is loaded eagerly with Include here, so RetrieveEntities is called
                // with loadObjectGraph false.
                // SQLite has no APPLY join, which the page details' Include next to the others needs: there the file details
                // are loaded with their page details first, and the tracked query below fixes the job files up to them.
                var useSQLite = LantavoDatabaseManagement.UsesSQLite;
                if (useSQLite)
                {
                    context.LantavoJobItems.Where(predicate).SelectMany(ji => ji.JobFiles).Select(jf => jf.FileDetail).Include(fd => fd.PageDetails).Load();
                }
                IQueryable<LantavoJobItem> query = (useSQLite ? context.LantavoJobItems : context.LantavoJobItems.AsNoTracking())
                                                .Include(ji => ji.JobFiles.Select(jf => jf.JobPages.Select(jp => jp.JobAreas.Select(ja => ja.JobPanels.Select(jq => jq.JobObjects)))))
                                                .Include(ji => ji.JobFiles.Select(jf => jf.ScanSetting))
                                                .Where(predicate)
                                                .Include(ji => ji.AccountingSetting.AccountingValues)
                                                .Include(ji => ji.JobFiles.Select(jf => jf.FileDetail))
                                                .Include(ji => ji.JobFiles.Select(jf => jf.JobPages.Select(jp => jp.JobAreas.Select(ja => ja.PrintQualitySetting))));
                if (!useSQLite)
                {
                    query = query.Include(ji => ji.JobFiles.Select(jf => jf.FileDetail.PageDetails));
                }
                if (orderDescendingByDate != null)
                {
                    Expression<Func<LantavoJobItem, DateTime>> orderByExpression = ji => ji.LastSubmittedAt;
                    query = orderDescendingByDate.Value ? query.OrderByDescending(orderByExpression) : query.OrderBy(orderByExpression);
                }
                return query;
            };

            var jobItems = RetrieveEntities(false, queryJobQueueItems).Reorder();
            jobItems.ForEach(x => x.SetProvidersRecursively(Providers));
            return jobItems;
        }

        /// <summary>
        /// Retrieve all <c>LantavoJobItem</c>s according to a predicate.
        /// All retrieved <c>LantavoJobItem</c>s will have been reordered if their <c>PrintQualitySetting</c> specifies this.
        /// </summary>
        /// <param name="orderDescendingByDate">Orders the retrieved entities by descending <c>LastSubmittedAt</c> if <c>true</c>,
        /// by ascending <c>LastSubmittedAt</c> if <c>false</c> or not at all if <c>null</c>.</param>
        /// <param name="predicate"></param>
        /// <returns></returns>
        [LantavoTraceEntryExit]
		public static IEnumerable<LantavoJobItem> RetrieveJobItems(Boolean? orderDescendingByDate, Expression<Func<LantavoJobItem, Boolean>> predicate)
		{
			if (predicate == null)
			{
				throw new ArgumentNullException(nameof(predicate));
			}

            Func<LantavoJobDefinitionContext, IQueryable<LantavoJobItem>> queryLatestJobItems = context =>
            {
                var query = context.LantavoJobItems.Where(predicate);
                if (orderDescendingByDate != null)
                {
                    Expression<Func<LantavoJobItem, DateTime>> orderByExpression = ji => ji.LastSubmittedAt;
                    query = orderDescendingByDate.Value ? query.OrderByDescending(orderByExpression) : query.OrderBy(orderByExpression);
                }
                return query;
            };

            // No Include is used in this query. Passing true loads each item's graph property by
            // property inside the same context, including file details.
            var jobItems = RetrieveEntities(true, queryLatestJobItems).Reorder();
            jobItems.ForEach(x => x.SetProvidersRecursively(Providers));
            return jobItems;
        }

        /// <summary>
        /// Updates an already stored <c>LantavoJobItem</c>.
        /// </summary>
        /// <param name="jobItemId">ID of the entity to update.</param>
        /// <param name="performUpdate">Gets the entity and can perform any update after which <c>determineSave</c> will be invoked.</param>
        /// <param name="determineSave">Determines whether a save of the entity should be done.</param>
        /// <param name="retrieve">Determines if <c>jobItem</c> is retrieved and returned.</param>
        /// <param name="jobItem">Returns the updated entity if <c>retrieve</c> is <c>true</c>, <c>null</c> otherwise.</param>
        /// <param name="result">Returns the result of <c>performUpdate</c>.</param>
        [LantavoTraceEntryExit]
        public static void UpdateJobItemById<TResult>(Int64 jobItemId,
                                                      Func<LantavoJobItem, TResult> performUpdate,
                                                      Func<LantavoJobItem, TResult, Boolean> determineSave,
                                                      Boolean retrieve,
                                                      out LantavoJobItem jobItem,
                                                      out TResult result)
        {
            if (performUpdate == null)
            {
                throw new ArgumentNullException(nameof(performUpdate));
            }

            if (determineSave == null)
            {
                throw new ArgumentNullException(nameof(determineSave));
            }

            Boolean saveDetermined;
            UpdateCacheEntity<LantavoJobItem, TResult>(cache => cache.LantavoJobItems, jobItemId, performUpdate, determineSave, retrieve, out jobItem, out result, out saveDetermined);
            // Reorder is called without a null check and before the null-conditional call below.
            // When retrieve is false, jobItem is null at this point, so any change here must keep
            // Reorder able to take null.
            jobItem.Reorder();
            jobItem?.SetProvidersRecursively(Providers);
        }

        /// <summary>
        /// Update scan status of a job file.
        /// </summary>
        /// <param name="jobFileId">Id of the current job file.</param>
        /// <param name="status">Status to be updated.</param>
        /// <param name="finishedAt">Time when it is finished.</param>
        [LantavoTraceEntryExit]
        public static void UpdateScanStatus(Int64 jobFileId, LantavoProcessingStatuses status, DateTime? finishedAt)
        {
            UpdateCacheEntity<LantavoJobFile>(cache => cache.LantavoJobFiles, jobFileId, jf =>
                {
                    Boolean didUpdate = true;
                    Boolean didNotUpdate = false;
                    // The flag only becomes true when a value actually changed. An update that
                    // changes nothing therefore skips the database write.
                    Boolean didSetToTrue = didNotUpdate;

                    // A job file with no ScanSetting is left unchanged, and false is returned, so
                    // nothing is saved.
                    if (jf.ScanSetting != null)
                    {
                        if (jf.ScanSetting.ScanStatus != status)
                        {
                            jf.ScanSetting.ScanStatus = status;
                            didSetToTrue |= didUpdate;
                        }
                        // A null finishedAt never clears a stored FinishedAt. Once a time has been
                        // set it can only be replaced by another non-null time.
                        if (jf.ScanSetting.FinishedAt != finishedAt &&
                            finishedAt != null) // FinishedAt should not be back to null) when it has been set
                        {
                            jf.ScanSetting.FinishedAt = finishedAt;
                            didSetToTrue |= didUpdate;
                        }
                    }
                    return didSetToTrue;
                });
        }

        /// <summary>
        /// Update scan file size.
        /// </summary>
        /// <param name="jobFileId">Id of job file.</param>
        /// <param name="fileSize">File size in bytes to be updated.</param>
        [LantavoTraceEntryExit]
        public static void UpdateScanFileSize(Int64 jobFileId, Int64 fileSize)
        {
            UpdateCacheEntity<LantavoJobFile>(cache => cache.LantavoJobFiles, jobFileId, jf =>
            {
                Boolean didUpdate = true;
                Boolean didNotUpdate = false;
                Boolean didSetToTrue = didNotUpdate;

                if (jf.ScanSetting != null)
                {
                    if(jf.ScanSetting.ResultingFileSize != fileSize)
                    {
                        jf.ScanSetting.ResultingFileSize = fileSize;
                        didSetToTrue |= didUpdate;
                    }
                }
                return didSetToTrue;
            });
        }

        /// <summary>
        /// Updates the status of the given job object.
        /// </summary>
        /// <param name="jobObjectId">ID of the job object to be matched for update.</param>
        /// <param name="status">Status to update to.</param>
        /// <param name="finishedAt">Time when this object is finished.</param>
        [LantavoTraceEntryExit]
        public static void UpdateStatus(Int64 jobObjectId, LantavoProcessingStatuses status, DateTime? finishedAt)
        {
            UpdateCacheEntity<LantavoJobObject>(cache => cache.LantavoJobObjects, jobObjectId, jo =>
            {
                Boolean didUpdate = true;
                Boolean didNotUpdate = false;
                Boolean didSetToTrue = didNotUpdate;

                if (jo.Status != status)
                {
                    jo.Status = status;
                    didSetToTrue |= didUpdate;
                }
                // This follows the same rule as for scan settings: a null finishedAt keeps the
                // existing FinishedAt.
                if (jo.FinishedAt != finishedAt &&
                    finishedAt != null) // FinishedAt should not be back to null) when it has been set
                {
                    jo.FinishedAt = finishedAt;
                    didSetToTrue |= didUpdate;
                }
                return didSetToTrue;
            });
        }

        /// <summary>
        /// Update cost tracking data of job object.
        /// </summary>
        /// <param name="jobObjectId">Id of the current job object.</param>
        /// <param name="costTrackingData">Cost tracking data to be updated.</param>
        [LantavoTraceEntryExit]
        public static void UpdateCostTrackingData(Int64 jobObjectId, LantavoCostTrackingData costTrackingData)
        {
            if (costTrackingData == null)
            {
                throw new ArgumentNullException(nameof(costTrackingData));
            }

            UpdateCacheEntity<LantavoJobObject>(cache => cache.LantavoJobObjects, jobObjectId, jo =>
            {
                if (jo.CostTrackingData == null)
                {
                    // should not be the case, but just in case...
                    jo.CostTrackingData = new LantavoCostTrackingData();
                }
                jo.CostTrackingData.Merge(costTrackingData);
                // This always returns true, so every call queues a database write, even when the
                // merge changed nothing.
                return true;
            });

        }

        /// <summary>
        /// Stores a job template. Does nothing if the given job template is <c>null</c>.
        /// </summary>
        /// <param name="jobTemplate"></param>
        [LantavoTraceEntryExit]
        public static void StoreJobTemplate(LantavoJobTemplate jobTemplate)
        {
            if (jobTemplate == null)
            {
                return;
            }

            StoreEntity<LantavoJobTemplate, Guid>(jobTemplate);
        }

        /// <summary>
        /// Retrieves a job template by its ID.
        /// </summary>
        /// <param name="jobTemplateId"></param>
        /// <returns></returns>
        [LantavoTraceEntryExit]
        public static LantavoJobTemplate RetrieveJobTemplateById(Guid jobTemplateId)
        {
            return RetrieveEntity<LantavoJobTemplate, Guid>(true, jobTemplateId);
        }

        /// <summary>
        /// Retrieves all stored job templates.
        /// </summary>
        /// <returns></returns>
        [LantavoTraceEntryExit]
        public static IEnumerable<LantavoJobTemplate> RetrieveAllJobTemplates()
        {
            return RetrieveEntities(true, context => context.LantavoJobTemplates);
        }

        /// <summary>
        /// Stores a file detail object.
        /// </summary>
        /// <param name="fileDetail"></param>
        [LantavoTraceEntryExit]
        public static void StoreFileDetail(LantavoFileDetail fileDetail)
        {
            if (fileDetail == null)
            {
                throw new ArgumentNullException(nameof(fileDetail));
            }

            // adjusting date time to ensure that the last modified value is between 1753-1-1 and 9999-12-31.
            fileDetail.FilePoolFileLastModified = LantavoNewToolsPortable.GetEfDateTime(fileDetail.FilePoolFileLastModified, fileDetail.FilePoolFileName);

            StoreEntity<LantavoFileDetail, Int64>(fileDetail);
        }

        /// <summary>
        /// Retrieves a file detail object by its file hash code,
        /// if such an entity has already been stored in the database.
        /// </summary>
        /// <param name="fileHashCode"></param>
        /// <returns></returns>
        [LantavoTraceEntryExit]
        public static LantavoFileDetail RetrieveFileDetailByHashCode(String fileHashCode)
        {
            return RetrieveFirstEntity(true, context => context.LantavoFileDetails, fd => fd.HashCode == fileHashCode);
        }

        /// <summary>
        /// Retrieves all stored file detail objects having one of the given file hash codes.
        /// </summary>
        /// <param name="fileHashCodes"></param>
        /// <returns><c>null</c> if <paramref name="fileHashCodes"/> is <c>null</c>.</returns>
        [LantavoTraceEntryExit]
        public static IEnumerable<LantavoFileDetail> RetrieveFileDetailsByHashCodes(IEnumerable<String> fileHashCodes)
        {
            if (fileHashCodes == null)
            {
                return null;
            }

            // Contains over the collection becomes an SQL IN list. An empty collection returns an
            // empty list, while null returns null as documented.
            return RetrieveEntities(true, context => context.LantavoFileDetails.Where(fd => fileHashCodes.Contains(fd.HashCode)));
        }

        #endregion

        #region Private Methods

        private static void StoreEntity<TEntity, TId>(TEntity entity) where TEntity : class, ILantavoJobDefinitionEntity<TEntity>, ILantavoEntityId<TId>
        {
            // If the database is not initialized, the store is skipped silently, with only a debug
            // trace, and no exception.
            if (!DatabaseInitialized)
            {
                LantavoTracer.TraceDebug("StoreEntity<{0}>: Database not initialized.", typeof(TEntity).Name);
                // Callers cannot tell a skipped store from a real one.
                return; // let it pass for testing
            }

            try
            {
                // we must fix "temporary IDs" (see here: https://stackoverflow.com/questions/9926264/not-null-constraint-exception-when-merging-with-foreign-key) 
                //  on the object graph registered with the context since otherwise we'll get a UpdateException when calling SaveChanges()
                entity.FixTemporaryIdsOnObjectGraph();

                using (var context = new LantavoJobDefinitionContext())
                {
                    SaveEntity<TEntity, TId>(context, entity, true);
                }
            }
            catch (DbEntityValidationException e)
            {
                LantavoTracer.TraceError(EntityInfoLines(entity));

                foreach (var eve in e.EntityValidationErrors)
                {
                    LantavoTracer.TraceError("Entity of type \"{0}\" in state \"{1}\" has the following validation errors:", eve.Entry.Entity.GetType().Name, eve.Entry.State);
                    foreach (var ve in eve.ValidationErrors)
                    {
                        LantavoTracer.TraceError("- Property: \"{0}\", Error: \"{1}\"", ve.PropertyName, ve.ErrorMessage);
                    }
                }

                AppendToExceptionsLogFile(e);

                // Validation and EntityException failures are wrapped in
                // LantavoStorageFailedOpenException. Every other exception is rethrown unchanged,
                // after it has been traced and logged.
                throw new LantavoStorageFailedOpenException(e.Message, e);
            }
            catch (EntityException e)
            {
                LantavoTracer.TraceException(e, EntityInfoLines(entity));
                AppendToExceptionsLogFile(e);
                throw new LantavoStorageFailedOpenException(e.Message, e);
            }
            catch (Exception e)
            {
                LantavoTracer.TraceException(e, EntityInfoLines(entity));
                AppendToExceptionsLogFile(e);
                throw;
            }
        }

        private static TEntity RetrieveFirstEntity<TEntity>(Boolean loadObjectGraph, Func<LantavoJobDefinitionContext, IQueryable<TEntity>> querySelector, Expression<Func<TEntity, Boolean>> predicate) where TEntity : class, ILantavoJobDefinitionEntity
        {
            return Retrieve(typeof(TEntity), c => LoadFirstEntity(loadObjectGraph, c, querySelector, predicate));
        }

        private static TEntity RetrieveEntity<TEntity, TId>(Boolean loadObjectGraph, TId entityId) where TEntity : class, ILantavoJobDefinitionEntity, ILantavoEntityId<TId>
                                                                                                   where TId : IEquatable<TId>
        {
            return Retrieve(typeof(TEntity), c => LoadEntity<TEntity, TId>(loadObjectGraph, c, entityId));
        }

        private static List<TEntity> RetrieveEntities<TEntity>(Boolean loadObjectGraph, Func<LantavoJobDefinitionContext, IQueryable<TEntity>> querySelector) where TEntity : class, ILantavoJobDefinitionEntity
        {
            Func<LantavoJobDefinitionContext, List<TEntity>> fetchEntities = c => querySelector(c).ToList();
            // This returns an empty list when the database is not initialized, because Retrieve
            // then yields null.
            return Retrieve(typeof(TEntity), c => LoadEntities<TEntity, List<TEntity>>(loadObjectGraph, c, fetchEntities)) ?? new List<TEntity>();
        }

        private static TResult Retrieve<TResult>(Type typeOfEntity, Func<LantavoJobDefinitionContext, TResult> fetchResult) where TResult : class
        {
            // If the database is not initialized, Retrieve returns null and does not touch the
            // database. Callers must handle a null result.
            if (!DatabaseInitialized)
            {
                LantavoTracer.TraceDebug("Retrieve<{0}>: Database not initialized.", typeOfEntity.Name);
                return null; // let it pass for testing
            }

            try
            {
                using (var context = new LantavoJobDefinitionContext())
                {
                    return fetchResult(context);
                }
            }
            catch (EntityException e)
            {
                LantavoTracer.TraceException(e, EntityInfoLines(typeOfEntity));
                AppendToExceptionsLogFile(e);
                throw new LantavoStorageFailedOpenException(e.Message, e);
            }
            catch (Exception e)
            {
                LantavoTracer.TraceException(e, EntityInfoLines(typeOfEntity));
                AppendToExceptionsLogFile(e);
                throw;
            }
        }

        private static void UpdateEntity<TEntity, TId, TResult>(TId entityId, Func<TEntity, TResult> performUpdate, Func<TEntity, TResult, Boolean> determineSave, Boolean retrieve, out TEntity entity, out TResult result, out Boolean saveDetermined) where TEntity : class, ILantavoJobDefinitionEntity<TEntity>, ILantavoEntityId<TId>
                                                                                                                                                                                                                                                 where TId : IEquatable<TId>
        {
            entity = null;
            result = default(TResult);
            saveDetermined = false;

            if (!DatabaseInitialized)
            {
                LantavoTracer.TraceDebug("UpdateEntity<{0}>: Database not initialized.", typeof(TEntity).Name);
                return; // let it pass for testing
            }

            try
            {
                using (var context = new LantavoJobDefinitionContext())
                {
                    // The graph is loaded with file details before performUpdate runs, so the
                    // delegate can change nested entities. The context tracks those changes, so
                    // SaveEntity is called without ApplyChanges.
                    entity = LoadEntity<TEntity>(true, context, c => c.Set<TEntity>().Find(entityId));
                    if (entity != null)
                    {
                        result = performUpdate(entity);
                        saveDetermined = determineSave(entity, result);
                        if (saveDetermined)
                        {
                            SaveEntity<TEntity, TId>(context, entity, false);
                        }
                    }
                }

                // retrieve only controls what is returned. The update has already been saved at
                // this point.
                if (!retrieve)
                {
                    entity = null;
                }
            }
            catch (EntityException e)
            {
                LantavoTracer.TraceException(e, EntityInfoLines(entity));
                AppendToExceptionsLogFile(e);
                throw new LantavoStorageFailedOpenException(e.Message, e);
            }
            catch (Exception e)
            {
                LantavoTracer.TraceException(e, EntityInfoLines(entity));
                AppendToExceptionsLogFile(e);
                throw;
            }
        }

        /// <summary>
        /// The entity is deep-cloned now because the queued store runs later on the background
        /// worker. Further changes to the cached instance after this point do not reach that
        /// database write. Parent back-references are not cloned, which avoids the circular graph.
        /// </summary>
        private static void EnqueueDatabaseStoreEntity<TEntity, TId>(TEntity entity, [System.Runtime.CompilerServices.CallerMemberName] String callerMemberName = "?") where TEntity : class, ILantavoJobDefinitionEntity<TEntity>, ILantavoEntityId<TId>, ILantavoDeepCloneWithoutParent<TEntity>
        {
            var description = LantavoTracer.Format("StoreEntity by {0} (type: {1}, ID: {2}, entity: {3})", callerMemberName, typeof(TEntity).Name, entity.Id, entity);

            // Since we will work with a copy of the entity at a later time,
            // we deep clone it. 
            // As our entities have circular dependencies, we don't clone the parent
            // self-references of entities.
            var entityClone = LantavoJobStorageCache.ConvertByDeepClone(entity);
            Action storeEntityClone = () =>
            {
                StoreEntity<TEntity, TId>(entityClone);
            };
            EnqueueDatabaseAction(description, storeEntityClone);
            // This starts the dequeue worker without waiting, so the caller returns before the
            // database write runs. The queue keeps the order of the writes.
            _executorDequeueDatabaseTasks.RunAsync().WaitNot("EnqueueDatabaseStoreEntity-Dequeue");
            return;
        }

        private static void EnqueueDatabaseUpdateEntity<TEntity, TId, TResult>(TId entityId, Func<TEntity, TResult> performUpdate, Func<TEntity, TResult, Boolean> determineSave, [System.Runtime.CompilerServices.CallerMemberName] String callerMemberName = "?") where TEntity : class, ILantavoJobDefinitionEntity<TEntity>, ILantavoEntityId<TId>
                                                                                                                                                                                                                                                                   where TId : IEquatable<TId>
        {
            var description = LantavoTracer.Format("UpdateEntity by {0} (type: {1}, ID: {2})", callerMemberName, typeof(TEntity).Name, entityId);
            Action updateEntity = () =>
            {
                TEntity _;
                TResult __;
                Boolean saveDetermined;
                UpdateEntity(entityId, performUpdate, determineSave, false, out _, out __, out saveDetermined);
            };
            EnqueueDatabaseAction(description, updateEntity);
            _executorDequeueDatabaseTasks.RunAsync().WaitNot("EnqueueDatabaseUpdateEntity-Dequeue");
        }

        private static void EnqueueDatabaseAction(String description, Action action)
        {
            if (action != null)
            {
                // The lock makes the ID assignment, stack capture and enqueue one step for
                // concurrent callers. The concurrent queue alone would not do that.
                lock (_databaseTasksQueue)
                {
                    var item = new LantavoJobStorageTasksQueueItem(action, description, LantavoTracer.GetStackTraceLines());
                    _databaseTasksQueue.Enqueue(item);
                    LantavoTracer.TraceInfo("enqueued {0}", item);
                }
            }
        }

        [LantavoTraceEntryExit]
        private static async Task DequeueDatabaseTasksViaExecutionHelperAsync()
        {
            LantavoJobStorageTasksQueueItem item;
            // Items are taken one at a time and each task is awaited before the next one starts,
            // so database writes never overlap. The loop ends when the queue is empty, and a later
            // enqueue starts the worker again.
            while (_databaseTasksQueue.TryDequeue(out item))
            {
                var dequeueDateTime = DateTime.Now;
                LantavoTracer.TraceInfo("dequeued {0} [lateness={1}]", item, dequeueDateTime - item.Timestamp);
                try
                {
                    // The queue item builds a cold Task, so it must be started here. Starting it a
                    // second time would throw.
                    item.Task.Start();
                    await item.Task;
                    LantavoTracer.TraceInfo("done {0} [duration={1}]", item, DateTime.Now - dequeueDateTime);
                }
                catch (Exception e)
                {
                    var stackTraceLines = new List<String>();
                    stackTraceLines.Add(LantavoTracer.Format("StackTrace from queuing {0}", item));
                    stackTraceLines.AddRange(item.Stacktrace ?? new[] { "   == null" });

                    LantavoTracer.TraceException(e, stackTraceLines.ToArray());
                }
            }
        }

        [LantavoTraceEntryExit]
        private static void StoreCacheEntity<TEntity>(Func<LantavoJobStorageCache, LantavoJobStorageCache.CacheSet<TEntity>> cacheSelector, TEntity entity) where TEntity : class, ILantavoJobDefinitionEntity<TEntity>, ILantavoEntityId, ILantavoDeepCloneWithoutParent<TEntity>
        {
            try
            {
                // we must fix "temporary IDs" (see here: https://stackoverflow.com/questions/9926264/not-null-constraint-exception-when-merging-with-foreign-key) 
                //  on the object graph registered with the context since otherwise we'll get a UpdateException when calling SaveChanges()
                entity.FixTemporaryIdsOnObjectGraph();

                var set = cacheSelector(_jobStorageCache);
                TEntity pushedOutEntity;
                // TrySaveCacheEntity returns a nullable result. True means the cache accepted the
                // entity, and the database write is then only queued. False or null means the
                // cache did not take it, so the entity is stored synchronously first and then
                // offered to the cache again.
                var success = set.TrySaveCacheEntity(entity, out pushedOutEntity);
                if (success == true)
                {
                    // The ID type is fixed to Int64 here because every cache-backed entity uses
                    // Int64 IDs.
                    EnqueueDatabaseStoreEntity<TEntity, Int64>(entity);
                }
                else
                {
                    // Can happen if the item was never in cache or has already been
                    // pushed out of cache.
                    // Store the entity in the database now.
                    LantavoTracer.TraceInfo(EntityInfoLines(entity, entity.Id, $"{nameof(set.TrySaveCacheEntity)} not successful."));

                    if (success == null)
                    {
                        LantavoTracer.TraceThisCannotHappen("Saving to the cache is not enabled. type of entity: {0}", typeof(TEntity).Name);
                    }

                    StoreEntity<TEntity, Int64>(entity);
                    LantavoTracer.TraceDebug(EntityInfoLines(entity, entity.Id, $"{nameof(StoreEntity)} called."));
                    success = set.TrySaveCacheEntity(entity, out pushedOutEntity);
                    if (success == false)
                    {
                        LantavoTracer.TraceError(EntityInfoLines(entity, entity.Id, $"{nameof(set.TrySaveCacheEntity)} failed."));
                    }
                }
            }
            catch (EntityException e)
            {
                LantavoTracer.TraceException(e, EntityInfoLines(entity, entity.Id));
                throw new LantavoStorageFailedOpenException(e.Message, e);
            }
            catch (Exception e)
            {
                LantavoTracer.TraceException(e, EntityInfoLines(entity, entity.Id));
                throw;
            }
        }

        private static TEntity RetrieveCacheEntity<TEntity>(Func<LantavoJobStorageCache, LantavoJobStorageCache.CacheSet<TEntity>> cacheSelector, Int64 entityId) where TEntity : class, ILantavoJobDefinitionEntity<TEntity>, ILantavoEntityId, ILantavoDeepCloneWithoutParent<TEntity>
        {
            TEntity entity = null;
            try
            {
                var set = cacheSelector(_jobStorageCache);
                var loadSuccess = set.TryLoadCacheEntity(entityId, out entity);
                // A successful load that returns null is treated like a miss, so the entity is
                // read from the database and then put into the cache.
                if (!loadSuccess || entity == null)
                {
                    // Can happen if the item was never in cache or has already been
                    // pushed out of cache.
                    // Retrieve the entity from database now.
                    if (!loadSuccess)
                    {
                        LantavoTracer.TraceInfo(EntityInfoLines(entity, entityId, $"{nameof(set.TryLoadCacheEntity)} not successful."));
                    }
                    else
                    {
                        LantavoTracer.TraceThisCannotHappen("Loaded entity for ID {1} is null. type of entity: {0}", typeof(TEntity).Name, entityId);
                    }

                    entity = RetrieveEntity<TEntity, Int64>(true, entityId);
                    if (entity == null)
                    {
                        LantavoTracer.TraceWarning(EntityInfoLines(entity, entityId, $"{nameof(RetrieveEntity)} returned null."));
                    }
                    else
                    {
                        LantavoTracer.TraceDebug(EntityInfoLines(entity, entityId, $"{nameof(RetrieveEntity)} called."));
                    }

                    if (entity != null)
                    {
                        // Store it in the cache for next time.
                        var success = set.TrySaveCacheEntity(entity);
                        if (success == false)
                        {
                            LantavoTracer.TraceError(EntityInfoLines(entity, entity.Id, $"{nameof(set.TrySaveCacheEntity)} failed."));
                        }
                    }
                }
                return entity;
            }
            catch (EntityException e)
            {
                LantavoTracer.TraceException(e, EntityInfoLines(entity, entityId));
                throw new LantavoStorageFailedOpenException(e.Message, e);
            }
            catch (Exception e)
            {
                LantavoTracer.TraceException(e, EntityInfoLines(entity, entityId));
                throw;
            }
        }

        private static void UpdateCacheEntity<TEntity>(Func<LantavoJobStorageCache, LantavoJobStorageCache.CacheSet<TEntity>> cacheSelector,
                                                       Int64 entityId,
                                                       Func<TEntity, Boolean> performUpdate) where TEntity : class, ILantavoJobDefinitionEntity<TEntity>, ILantavoEntityId, ILantavoDeepCloneWithoutParent<TEntity>
        {
            Boolean saveDetermined;
            Boolean result;
            TEntity entity;
            // For this overload the Boolean returned by performUpdate itself decides whether to
            // save.
            UpdateCacheEntity(cacheSelector, entityId, performUpdate, (y, r) => r, false, out entity, out result, out saveDetermined);
        }

        private static void UpdateCacheEntity<TEntity, TResult>(Func<LantavoJobStorageCache, LantavoJobStorageCache.CacheSet<TEntity>> cacheSelector
                                                                , Int64 entityId
                                                                , Func<TEntity, TResult> performUpdate
                                                                , Func<TEntity, TResult, Boolean> determineSave
                                                                , Boolean retrieve
                                                                , out TEntity entity
                                                                , out TResult result
                                                                , out Boolean saveDetermined) where TEntity : class, ILantavoJobDefinitionEntity<TEntity>, ILantavoEntityId, ILantavoDeepCloneWithoutParent<TEntity>
        {
            entity = null;
            try
            {
                var set = cacheSelector(_jobStorageCache);
                TEntity updateEntity;
                var tryUpdateSuccess = set.TryUpdateCacheEntity(entityId, performUpdate, retrieve, out entity, out updateEntity, out result);
                // When retrieve is true, a successful cache update that returns no entity is not
                // trusted. The update then goes through the database instead.
                if (tryUpdateSuccess && (!retrieve || entity != null))
                {
                    // determineSave gets the cache's update entity together with the result of
                    // performUpdate, and only a true result queues a database write. This lets the
                    // update delegates skip the write when no value changed.
                    saveDetermined = determineSave(updateEntity, result);
                    if (saveDetermined)
                    {
                        EnqueueDatabaseStoreEntity<TEntity, Int64>(updateEntity);
                    }
                }
                else
                {
                    // Can happen if the item was never in cache or has already been
                    // pushed out of cache.
                    // Update the entity in the database now.
                    if (!tryUpdateSuccess)
                    {
                        LantavoTracer.TraceInfo(EntityInfoLines(entity, entityId, $"{nameof(set.TryUpdateCacheEntity)} not successful."));
                    }
                    else
                    {
                        LantavoTracer.TraceThisCannotHappen("Retrieved entity for ID {1} is null. type of entity: {0}", typeof(TEntity).Name, entityId);
                    }

                    // On a cache miss the update runs directly against the database, and retrieve
                    // is forced to true so the loaded entity can be put into the cache. The
                    // caller's retrieve flag is applied afterwards.
                    UpdateEntity<TEntity, Int64, TResult>(entityId, performUpdate, determineSave, true, out entity, out result, out saveDetermined);
                    if (entity == null)
                    {
                        LantavoTracer.TraceWarning(EntityInfoLines(entity, entityId, $"{nameof(UpdateEntity)} returned null."));
                    }
                    else
                    {
                        LantavoTracer.TraceDebug(EntityInfoLines(entity, entityId, $"{nameof(UpdateEntity)} called."));
                    }

                    if (entity != null)
                    {
                        // Store it in the cache for next time.
                        var success = set.TrySaveCacheEntity(entity);
                        if (success == false)
                        {
                            LantavoTracer.TraceError(EntityInfoLines(entity, entity.Id, $"{nameof(set.TrySaveCacheEntity)} failed."));
                        }
                    }

                    if (!retrieve)
                    {
                        entity = null;
                    }
                }
            }
            catch (EntityException e)
            {
                LantavoTracer.TraceException(e, EntityInfoLines(entity, entityId));
                throw new LantavoStorageFailedOpenException(e.Message, e);
            }
            catch (Exception e)
            {
                LantavoTracer.TraceException(e, EntityInfoLines(entity, entityId));
                throw;
            }
        }

        private static void SaveEntity<TEntity, TId>(LantavoJobDefinitionContext context, TEntity entity, Boolean applyChanges) where TEntity : class, ILantavoJobDefinitionEntity<TEntity>, ILantavoEntityId<TId>
        {
            if (applyChanges)
            {
                ApplyChanges<TEntity, TId>(context, entity);
            }

            Boolean hasSaved = false;
            // The loop repeats SaveChanges until one call succeeds. On an optimistic concurrency
            // conflict each conflicting entry is refreshed with ClientWins, so the in-memory
            // values overwrite the database values, and it is then saved again. An exception other
            // than OptimisticConcurrencyException leaves the loop and goes to the caller.
            do
            {
                try
                {
                    context.SaveChanges();
                    hasSaved = true;
                }
                catch (OptimisticConcurrencyException e)
                {
                    LantavoTracer.TraceException(LantavoTraceLevels.Public, e, EntityInfoLines(entity));

                    foreach (var x in e.StateEntries)
                    {
                        LantavoTracer.TraceWarning("There are conflicting changes in the database for a {0}.", x.Entity.GetType().Name);
                        // ClientWins keeps the local changes and only takes the current original
                        // values from the database, so the next save is no longer rejected as a
                        // conflict.
                        var refreshMode = RefreshMode.ClientWins;
                        context.ObjectContext.Refresh(refreshMode, x.Entity);
                        context.SaveChanges();
                        LantavoTracer.TraceWarning("{1} handled using RefreshMode '{0}'.", refreshMode, e.GetType().Name);
                    }
                }
            }
            while (!hasSaved);
        }

        private static TEntity ApplyChanges<TEntity, TId>(LantavoJobDefinitionContext context, TEntity entity) where TEntity : class, ILantavoJobDefinitionEntity<TEntity>, ILantavoEntityId<TId>
        {
            var dbSet = context.Set<TEntity>();
            // Find first looks in the entities already tracked by this context, then in the
            // database. A null result means this ID has not been stored yet, so the graph is added
            // as new.
            var foundEntity = dbSet.Find(entity.Id);
            if (foundEntity == null)
            {
                // add new
                ReplaceFileDetails(context, entity);
                dbSet.Add(entity);
                foundEntity = entity;
            }
            else
            {
                // NOTE: We need to load all navigation properties on obj, because marking any navigation properties as deleted later on will only work if 
                // such properties are loaded.
                LoadObjectGraphWithoutFileDetails(context, foundEntity);

                // Replace silly IDs with proper entities
                ReplaceFileDetails(context, entity);

                // Equalize the existing entity with the new one value wise.
                // This way it is not necessary to do a full update of the 
                // entity in database.
                foundEntity.ValueEqualizeTo(entity, obj =>
                {
                    // This callback will be called for all parent-child
                    // relationships on collections, which are in the 
                    // existing entity but not in the new one.
                    SetEntityStateDeletedOnObjectGraph(context, obj);
                });
            }

            return foundEntity;
        }

        /// <summary>
        /// Replace the file detail objects with objects actually registered as entities in the database,
        /// by loading the entities with the same IDs from the database if existent.
        /// Otherwise, we cannot add an entity will whe used inside the object graph created by loading the entity having the same ID.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="entity"></param>
        private static void ReplaceFileDetails<TEntity>(LantavoJobDefinitionContext context, TEntity entity)
        {
            if (entity is LantavoJobItem)
            {
                (entity as LantavoJobItem).JobFiles.CallOnItems(jf => ReplaceFileDetail(context, jf));
            }
            else
            {
                // Any entity that is not a LantavoJobItem is cast to LantavoJobFile. For other
                // types the cast yields null, and ReplaceFileDetail then does nothing.
                ReplaceFileDetail(context, entity as LantavoJobFile);
            }
        }

        private static void ReplaceFileDetail(LantavoJobDefinitionContext context, LantavoJobFile jobFile)
        {
            if (jobFile?.FileDetail != null)
            {
                // The file detail is replaced by the tracked instance that has the same ID. If no
                // row with that ID exists, Find returns null and the job file loses its file
                // detail reference.
                jobFile.FileDetail = context.LantavoFileDetails.Find(jobFile.FileDetail.Id);
            }
        }

        private static TEntity LoadFirstEntity<TEntity>(Boolean loadObjectGraph, LantavoJobDefinitionContext context, Func<LantavoJobDefinitionContext, IQueryable<TEntity>> querySelector, Expression<Func<TEntity, Boolean>> predicate) where TEntity : class, ILantavoJobDefinitionEntity
        {
            return predicate != null ? LoadEntity<TEntity>(loadObjectGraph, context, c => querySelector(c).FirstOrDefault(predicate))
                                     : LoadEntity<TEntity>(loadObjectGraph, context, c => querySelector(c).FirstOrDefault());
        }

        private static TEntity LoadEntity<TEntity, TId>(Boolean loadObjectGraph, LantavoJobDefinitionContext context, TId entityId) where TEntity : class, ILantavoJobDefinitionEntity, ILantavoEntityId<TId>
                                                                                                                      where TId : IEquatable<TId>
        {
            return LoadEntity<TEntity>(loadObjectGraph, context, c => c.Set<TEntity>().Find(entityId));
        }

        private static TEntity LoadEntity<TEntity>(Boolean loadObjectGraph, LantavoJobDefinitionContext context, Func<LantavoJobDefinitionContext, TEntity> fetchEntity) where TEntity : class, ILantavoJobDefinitionEntity
        {
            var retrievedEntity = fetchEntity(context);
            if (loadObjectGraph && retrievedEntity != null)
            {
                LoadObjectGraphWithFileDetails(context, retrievedEntity);
            }
            return retrievedEntity;
        }

        private static TEntityCollection LoadEntities<TEntity, TEntityCollection>(Boolean loadObjectGraph, LantavoJobDefinitionContext context, Func<LantavoJobDefinitionContext, TEntityCollection> fetchEntities) where TEntity : class, ILantavoJobDefinitionEntity
                                                                                                                                                                                      where TEntityCollection : IEnumerable<TEntity>
        {
            TEntityCollection retrievedEntities = fetchEntities(context);
            if (loadObjectGraph)
            {
                foreach (var obj in retrievedEntities)
                {
                    if (obj != null)
                    {
                        LoadObjectGraphWithFileDetails(context, obj);
                    }
                }
            }
            return retrievedEntities;
        }

        private static void LoadObjectGraphWithoutFileDetails(LantavoJobDefinitionContext context, ILantavoJobDefinitionEntity entity)
        {
            entity.CallOnObjectGraph(obj =>
                                     {
                                         LoadNonParentNavigationPropertiesWithoutFileDetails(context, obj);
                                     }, null, obj => LoadNavigationPropertiesOfOwnedObject(context, obj), null);
        }

        private static void LoadObjectGraphWithFileDetails(LantavoJobDefinitionContext context, ILantavoJobDefinitionEntity entity)
        {
            entity.CallOnObjectGraph(obj =>
                                     {
                                         LoadNonParentNavigationPropertiesWithFileDetails(context, obj);
                                     }, null, obj => LoadNavigationPropertiesOfOwnedObject(context, obj), null);
        }

        private static void LoadNonParentNavigationPropertiesWithFileDetails(LantavoJobDefinitionContext context, ILantavoJobDefinitionEntity entity)
        {
            // NOTE: We need to load all non-parent navigation properties on obj, because marking any navigation properties as deleted later on will only work if 
            // such properties are loaded.
            foreach (var propertyName in entity.NonParentNavigationPropertyNamesWithFileDetail)
            {
                context.ObjectContext.LoadProperty(entity, propertyName);
            }
        }

        /// <summary>
        /// Owned settings (print quality with its filter chains, accounting, pens, cost tracking, page details) name no
        /// navigation properties: all of theirs are loaded (their constructors' default objects are replaced by the stored ones).
        /// </summary>
        private static void LoadNavigationPropertiesOfOwnedObject(LantavoJobDefinitionContext context, Object obj)
        {
            ObjectStateEntry entry;
            if (!(obj is ILantavoJobDefinitionEntity) && context.ObjectContext.ObjectStateManager.TryGetObjectStateEntry(obj, out entry) && entry.State != EntityState.Added)
            {
                foreach (var navigation in context.ObjectContext.MetadataWorkspace.GetItem<EntityType>(obj.GetType().FullName, DataSpace.OSpace).NavigationProperties)
                {
                    var relatedEnd = entry.RelationshipManager.GetRelatedEnd(navigation.RelationshipType.FullName, navigation.ToEndMember.Name);
                    if (!relatedEnd.IsLoaded)
                    {
                        relatedEnd.Load();
                    }
                }
            }
        }

        private static void LoadNonParentNavigationPropertiesWithoutFileDetails(LantavoJobDefinitionContext context, ILantavoJobDefinitionEntity entity)
        {
            foreach (var propertyName in entity.NonParentNavigationPropertyNamesWithoutFileDetail)
            {
                context.ObjectContext.LoadProperty(entity, propertyName);
            }
        }

        /// <summary>
        /// Sets all entities of this context that are related with aggregations to the context's <paramref name="entity"/> into the <c>EntityState.Deleted</c> state.
        /// </summary>
        /// <param name="context">The <c>DbContext</c> containing the entity to work with as well as the entities with associations to the <paramref name="entity"/>.</param>
        /// <param name="entity">The entity for which all entities with associations should be set to the <c>EntityState.Deleted</c> state.</param>
        private static void SetEntityStateDeletedOnObjectGraph(LantavoJobDefinitionContext context, Object entity)
        {
            (entity as ILantavoJobDefinitionEntity)?.CallOnObjectGraph(null, null, obj => ChangeEntityState(context, obj, EntityState.Deleted), obj => obj is LantavoFileDetail);
        }

        private static void ChangeEntityState(LantavoJobDefinitionContext context, Object entity, EntityState state)
        {
            context.Entry(entity).State = state;
        }

        private static String[] EntityInfoLines(Type typeOfEntity, String issue = null)
        {
            var ret = new List<String>();
            if (issue != null)
            {
                ret.Add(issue);
            }
            ret.Add(LantavoTracer.Format("type of entity: {0}.", typeOfEntity?.Name ?? "null"));
            return ret.ToArray();
        }

        private static String[] EntityInfoLines<TEntity>(TEntity entity, String issue = null) where TEntity : class
        {
            return EntityInfoLines(entity, id: GetId(entity), issue: issue);
        }

        private static String[] EntityInfoLines<TEntity>(TEntity entity, Object id, String issue = null) where TEntity : class
        {
            var ret = new List<String>();
            if (issue != null)
            {
                ret.Add(issue);
            }
            ret.Add(LantavoTracer.Format("type of entity: {0}", typeof(TEntity).Name)
                    + (id == null ? null : LantavoTracer.Format(", ID: {0}", id))
                    + (entity == null ? null : LantavoTracer.Format(", entity: {0}", entity))
                    + ".");

            if (entity != null)
            {
                // A throwaway context is used to attach the entity and walk its parent chain for
                // the trace. Attaching can throw if the graph is already tracked elsewhere. That
                // exception is captured and added to the lines instead of being thrown.
                EntityState? invalidState = null;
                Exception exception = null;
                var parentHierarchy = new List<Object>();
                using (var context = new LantavoJobDefinitionContext())
                {
                    try
                    {
                        context.Set<TEntity>().Attach(entity);
                        var par = (Object)entity;
                        // The walk stops at the first entity with no parent, or when a parent
                        // cannot be loaded because the entity is Added, Deleted or Detached.
                        while (par != null && !invalidState.HasValue)
                        {
                            parentHierarchy.Add(par);
                            par = GetParent(context, par, out invalidState);
                        }
                    }
                    catch (Exception e)
                    {
                        exception = e;
                    }

                    ret.Add("   parent hierarchy (inverted):");
                    foreach (var par in parentHierarchy)
                    {
                        ret.Add(LantavoTracer.Format("      {0} with ID={1}: {2}", par.GetType().Name, GetId(par), par.ToString()));
                    }
                    ret.Add("   Further parent not found (but may exist)." + (invalidState.HasValue ? LantavoTracer.Format(" Last parent has {0} '{1}'.", nameof(EntityState), invalidState.Value) : String.Empty));
                    if (exception != null)
                    {
                        ret.Add("   Exception caught when getting parents:");
                        ret.AddRange(exception.ToString().SplitLines());
                    }
                }
            }
            return ret.ToArray();
        }

        private static Object GetParent(LantavoJobDefinitionContext context, Object entity, out EntityState? invalidState)
        {
            invalidState = null;
            // Only the first cast that matches returns a non-null value. The chain runs object →
            // panel → area → page → file → item, and a job item has no parent here.
            Object parent = GetParent(context, entity as LantavoJobObject, x => x.JobPanel, ref invalidState) ?? GetParent(context, entity as LantavoJobPanel, x => x.JobArea, ref invalidState)
                            ?? GetParent(context, entity as LantavoJobArea, x => x.JobPage, ref invalidState) ?? GetParent(context, entity as LantavoJobPage, x => x.JobFile, ref invalidState)
                            ?? GetParent(context, entity as LantavoJobFile, x => x.JobItem, ref invalidState);
            return parent;
        }

        private static Object GetParent<TEntity>(LantavoJobDefinitionContext context, TEntity entity, Expression<Func<TEntity, Object>> parentSelector, ref EntityState? invalidState) where TEntity : class
        {
            Object parent = null;
            if (entity != null)
            {
                var compiledParentSelector = parentSelector.Compile();
                parent = compiledParentSelector(entity);
                if (parent == null)
                {
                    EntityState state = context.ObjectContext.ObjectStateManager.GetObjectStateEntry(entity).State;
                    switch (state)
                    {
                        case EntityState.Added:
                        case EntityState.Deleted:
                        case EntityState.Detached:
                            invalidState = state;
                            break;

                        default: // EntityState.Unchanged, EntityState.Modified
                            // Only Unchanged or Modified entries are backed by the database, so
                            // the missing parent reference is loaded only in that case. AppendOnly
                            // keeps any already tracked instance.
                            context.ObjectContext.LoadProperty(entity, parentSelector, MergeOption.AppendOnly);
                            parent = compiledParentSelector(entity);
                            break;
                    }
                }
            }
            return parent;
        }

        private static Object GetId(Object entity)
        {
            var entityId = entity as ILantavoEntityId;
            if (entityId != null)
            {
                // knows type of ID
                return entityId.Id;
            }
            // type of ID is unknown, resolving it through reflection
            return GetIdStringByReflection(entity);
        }

        private static String GetIdStringByReflection(Object entity)
        {
            Object id;
            if (!entity.ReflectionTryGetValueObject("Id", out id))
            {
                return "<none>";
            }
            if (id == null)
            {
                return "<null>";
            }
            return id.ToString();
        }

        private static void AppendToExceptionsLogFile(Exception exception)
        {
            // If no trace file path existed at startup, the exceptions log is disabled and this
            // method does nothing.
            if (_exceptionsLogFilePath != null)
            {
                LantavoTracer.AppendLogFile(_exceptionsLogFilePath, String.Empty, DateTime.Now.ToStringInvariant(3, false), exception.ToString(), String.Empty);
            }
        }

        private static void SerializeEntity<TEntity>(TEntity entity, Boolean serialize)
        {
            if (serialize)
            {
                using (var fileStream = new FileStream(Path.Combine(@"C:\", LantavoNewToolsPortable.InvariantFormat("entity_{0}_{1}.xml", DateTime.Now.Ticks, typeof(TEntity).Name)), FileMode.Create, FileAccess.ReadWrite))
                {
                    System.Runtime.Serialization.NetDataContractSerializer ser = new System.Runtime.Serialization.NetDataContractSerializer();
                    ser.WriteObject(fileStream, entity);
                }
            }
        }

        #endregion

        /// <summary>
        /// Item of the internal queue that handles sequential execution of <c>Task</c>s.
        /// </summary>
        private class LantavoJobStorageTasksQueueItem
        {
            #region Private Fields

            private static Int64 _lastGeneratedId;

            private String _representingString;

            #endregion

            #region Constructors and Destructors

            /// <summary>
            /// Instantiates a new <c>LantavoJobStorageTasksQueueItem</c> to work with.
            /// </summary>
            public LantavoJobStorageTasksQueueItem(Action action, String description, String[] stacktrace)
            {
                if (action == null)
                {
                    throw new ArgumentNullException(nameof(action));
                }

                // Interlocked makes the IDs unique and increasing across threads. The first item
                // gets ID 1.
                this.Id = Interlocked.Increment(ref _lastGeneratedId);
                // The task is created cold and is only started by the dequeue worker. This is how
                // the worker keeps the writes in order.
                this.Task = new Task(action);
                this.Description = description;
                this.Stacktrace = stacktrace;
                // This is the time the item was enqueued. The dequeue trace uses it to report how
                // long the item waited in the queue.
                this.Timestamp = DateTime.Now;
                this._representingString = LantavoNewToolsPortable.InvariantFormat("DB-task {0} [{1:yyyy-MM-dd HH:mm:ss.fff}]: {2}", this.Id, this.Timestamp, this.Description);
            }

            #endregion

            #region Public Properties

            /// <summary>
            /// The unique ID of this <c>LantavoJobStorageTasksQueueItem</c>.
            /// </summary>
            public Int64 Id
            {
                get;
                private set;
            }

            /// <summary>
            /// The <c>Task</c> to execute.
            /// </summary>
            public Task Task
            {
                get;
                private set;
            }

            /// <summary>
            /// The description readable by the human user.
            /// </summary>
            public String Description
            {
                get;
                private set;
            }

            /// <summary>
            /// The stacktrace giving detailed information of the queuing method(s).
            /// </summary>
            public String[] Stacktrace
            {
                get;
                private set;
            }

            public DateTime Timestamp
            {
                get;
                private set;
            }

            #endregion

            #region Methods

            #region Public Methods and Operators

            /// <summary>
            /// A <c>String</c> representation of this <c>LantavoJobStorageTasksQueueItem</c>, used for debugging.
            /// </summary>
            public override String ToString()
            {
                return _representingString;
            }

            #endregion

            #endregion
        }
    }
}
