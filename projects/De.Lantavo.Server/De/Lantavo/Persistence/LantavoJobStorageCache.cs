/*
 * Keeps one in-memory list of job items and exposes it through three typed CacheSet views: job
 * items, plus job files and job objects found by walking down each item's nested collections. All
 * three views share a single CacheWrapper and therefore one reader-writer lock. Loads and saves
 * pass through DeepCloneWithoutParent, so callers get copies and the cache keeps its own
 * instances. TryUpdateCacheEntity instead runs a callback on the cached instance itself under the
 * write lock. Saving works only for job items, and removal is offered only for job items; Dispose
 * releases the lock through the wrapper.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using De.DorraRo;
using De.DorraRo.Model;

namespace De.Lantavo.Persistence
{
    public class LantavoJobStorageCache : IDisposable
    {
        /// <summary>
        /// Read contract for a cache: GetEntityFromCache returns the cached instance with the given
        /// id or null, and CacheSet calls it only while holding CacheLock.
        /// </summary>
        private interface ILantavoCacheWrapper<TEntity>
            where TEntity : class, ILantavoEntityId
        {
            LantavoReaderWriterLockSlimHolder CacheLock { get; }

            TEntity GetEntityFromCache(long entityId);
        }

        /// <summary>
        /// Optional write contract; a wrapper that lacks it makes CacheSet report saving as
        /// unsupported.
        /// </summary>
        private interface ILantavoCacheWrapperWithSave<TEntity> : ILantavoCacheWrapper<TEntity>
            where TEntity : class, ILantavoEntityId
        {
            bool TrySaveEntityToCache(TEntity entityForCache);
        }

        /// <summary>
        /// Typed view over a cache wrapper that adds cloning and locking around the raw wrapper
        /// calls.
        /// </summary>
        public sealed class CacheSet<TEntity>
            where TEntity : class, ILantavoEntityId, ILantavoDeepCloneWithoutParent<TEntity>
        {
            private readonly ILantavoCacheWrapper<TEntity> _cacheWrapper;
            private readonly ILantavoCacheWrapperWithSave<TEntity> _cacheWrapperWithSave;

            public bool IsSaveEnabled
            {
                get { return _cacheWrapperWithSave != null; }
            }

            /// <summary>
            /// Takes object so that one wrapper implementing several generic interfaces can back
            /// different entity types. The read interface is required and throws if missing; the
            /// save interface is optional and leaves _cacheWrapperWithSave null.
            /// </summary>
            public CacheSet(object cacheWrapper)
            {
                _cacheWrapper = cacheWrapper as ILantavoCacheWrapper<TEntity>;
                _cacheWrapperWithSave = cacheWrapper as ILantavoCacheWrapperWithSave<TEntity>;

                if (_cacheWrapper == null)
                {
                    throw new ArgumentException(
                        "The given CacheWrapper doesn't implement the required interface.", "cacheWrapper");
                }
            }

            public bool? TrySaveCacheEntity(TEntity entity)
            {
                TEntity entityForCacheDummy;
                return TrySaveCacheEntity(entity, out entityForCacheDummy);
            }

            /// <summary>
            /// Three outcomes: null when the wrapper cannot save, false when entity is null (the
            /// clone is then null), otherwise the wrapper's result. entityForCache is the instance
            /// now held by the cache, not a detached copy.
            /// </summary>
            public bool? TrySaveCacheEntity(TEntity entity, out TEntity entityForCache)
            {
                // return null if not supported by _cacheWrapper
                if (_cacheWrapperWithSave == null)
                {
                    entityForCache = null;
                    return null;
                }

                // The clone is made before taking the write lock, so the lock is held only for the
                // list change, and later edits to the caller's object do not reach the cache.
                entityForCache = ConvertByDeepClone(entity);
                if (entityForCache == null)
                {
                    return false;
                }

                bool result;
                using (_cacheWrapperWithSave.CacheLock.EnteredLockWrapper(LantavoReaderWriterLockSlimMode.Write))
                {
                    result = _cacheWrapperWithSave.TrySaveEntityToCache(entityForCache);
                }
                return result;
            }

            public bool TryLoadCacheEntity(long entityId, out TEntity entity)
            {
                TEntity entityInCacheDummy;
                return TryLoadCacheEntity(entityId, out entity, out entityInCacheDummy);
            }

            /// <summary>
            /// entity is a clone for the caller; entityInCache is the live cached instance,
            /// returned as found under the read lock.
            /// </summary>
            public bool TryLoadCacheEntity(long entityId, out TEntity entity, out TEntity entityInCache)
            {
                using (_cacheWrapper.CacheLock.EnteredLockWrapper(LantavoReaderWriterLockSlimMode.Read))
                {
                    entityInCache = _cacheWrapper.GetEntityFromCache(entityId);
                    if (entityInCache == null)
                    {
                        entity = null;
                        return false;
                    }

                    entity = ConvertByDeepClone(entityInCache);
                    return true;
                }
            }

            /// <summary>
            /// The lookup runs under an upgradeable read, the callback under a write lock, and the
            /// clone under a downgraded read lock. performUpdate mutates the cached instance in
            /// place. When no entity has the id, it returns false with null entities and default
            /// result, and the callback is not run.
            /// </summary>
            public bool TryUpdateCacheEntity<TResult>(long entityId,
                                                      Func<TEntity, TResult> performUpdate,
                                                      bool loadEntity,
                                                      out TEntity entity,
                                                      out TEntity entityInCache,
                                                      out TResult result)
            {
                if (performUpdate == null)
                {
                    throw new ArgumentNullException("performUpdate");
                }

                using (var readLockWrapper = _cacheWrapper.CacheLock.EnteredLockWrapper(LantavoReaderWriterLockSlimMode.UpgradeableRead))
                {
                    entityInCache = _cacheWrapper.GetEntityFromCache(entityId);
                    if (entityInCache == null)
                    {
                        result = default(TResult);
                        entity = null;
                        return false;
                    }

                    // Taking Write while still inside UpgradeableRead upgrades the lock, so the
                    // entity found above is still the one being updated.
                    using (_cacheWrapper.CacheLock.EnteredLockWrapper(LantavoReaderWriterLockSlimMode.Write))
                    {
                        result = performUpdate(entityInCache);
                    }

                    // Readers may resume once the update is done; the clone below still runs
                    // without a writer changing the entity under it.
                    readLockWrapper.Downgrade(LantavoReaderWriterLockSlimMode.Read);

                    // loadEntity false skips the clone when the caller needs only the callback's
                    // result.
                    entity = loadEntity
                                 ? ConvertByDeepClone(entityInCache)
                                 : null;

                    return true;
                }
            }
        }

        public CacheSet<LantavoJobItem> LantavoJobItems { get; private set; }
        public CacheSet<LantavoJobFile> LantavoJobFiles { get; private set; }
        public CacheSet<LantavoJobObject> LantavoJobObjects { get; private set; }


        /// <summary>
        /// Stores only job items. Files and objects are not stored separately but found by
        /// flattening the items' nested collections, and saving is implemented only for job items.
        /// </summary>
        private sealed class CacheWrapper :
            ILantavoCacheWrapperWithSave<LantavoJobItem>,
            ILantavoCacheWrapper<LantavoJobItem>,
            ILantavoCacheWrapper<LantavoJobFile>,
            ILantavoCacheWrapper<LantavoJobObject>,
            IDisposable
        {
            /// <summary>
            /// Holds the cloned items, in order of first save; saving replaces by id, so each id
            /// appears at most once through that path.
            /// </summary>
            private readonly IList<LantavoJobItem> _cachedJobItems = new List<LantavoJobItem>();
            private readonly LantavoReaderWriterLockSlimHolder _cacheLock = new LantavoReaderWriterLockSlimHolder();


            public IList<LantavoJobItem> CachedJobItems
            {
                get { return _cachedJobItems; }
            }

            public LantavoReaderWriterLockSlimHolder CacheLock
            {
                get { return _cacheLock; }
            }


            /// <summary>
            /// Replaces the entry with the same id in place, otherwise appends and traces the new
            /// count. Always returns true. Example: with ids 5 and 7 cached, saving 7 overwrites
            /// index 1 and the count stays 2; saving 9 appends and the count becomes 3.
            /// </summary>
            bool ILantavoCacheWrapperWithSave<LantavoJobItem>.TrySaveEntityToCache(LantavoJobItem entityForCache)
            {
                if (entityForCache == null)
                {
                    throw new ArgumentNullException("entityForCache");
                }

                var cachedEntity = GetEntityFromCollection(entityForCache.Id, CachedJobItems);

                // When no item has the id, cachedEntity is null and IndexOf yields -1, which takes
                // the append branch.
                var cacheEntryIndex = CachedJobItems.IndexOf(cachedEntity);
                if (cacheEntryIndex >= 0)
                {
                    CachedJobItems[cacheEntryIndex] = entityForCache;
                }
                else
                {
                    CachedJobItems.Add(entityForCache);

                    LantavoTracer.TraceInfo("Added job to cache. ID: {0}. ({1} jobs in cache now.)", entityForCache.Id, CachedJobItems.Count);
                    LantavoTracer.TraceDebug("CachedJobItems: {0}. (Count={1})", String.Join(", ", CachedJobItems.Select(x => x.Id)), CachedJobItems.Count);
                }

                return true;
            }

            LantavoJobItem ILantavoCacheWrapper<LantavoJobItem>.GetEntityFromCache(long entityId)
            {
                var jobItemCollection = CachedJobItems;

                return GetEntityFromCollection(entityId, jobItemCollection);
            }

            /// <summary>
            /// Each lookup scans the files of every cached item, so its cost grows with the whole
            /// cache.
            /// </summary>
            LantavoJobFile ILantavoCacheWrapper<LantavoJobFile>.GetEntityFromCache(long entityId)
            {
                var jobFileCollection =
                    CachedJobItems.SelectMany(x => x.JobFiles);

                return GetEntityFromCollection(entityId, jobFileCollection);
            }

            /// <summary>
            /// Walks five levels below each item: files, pages, areas, panels and then objects.
            /// </summary>
            LantavoJobObject ILantavoCacheWrapper<LantavoJobObject>.GetEntityFromCache(long entityId)
            {
                var jobObjectCollection =
                    CachedJobItems
                        .SelectMany(x => x.JobFiles)
                        .SelectMany(x => x.JobPages)
                        .SelectMany(x => x.JobAreas)
                        .SelectMany(x => x.JobPanels)
                        .SelectMany(x => x.JobObjects);

                return GetEntityFromCollection(entityId, jobObjectCollection);
            }

            /// <summary>
            /// The _disposed flag makes repeated calls harmless, and the lock is disposed only when
            /// called from Dispose().
            /// </summary>
            private void Dispose(bool disposing)
            {
                if (!_disposed)
                {
                    if (disposing)
                    {
                        if (_cacheLock != null)
                        {
                            _cacheLock.Dispose();
                        }
                    }

                    _disposed = true;
                }
            }

            private bool _disposed;

            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }
        }

        /// <summary>
        /// The single wrapper passed to all three CacheSets, so every view shares its list and
        /// lock.
        /// </summary>
        private readonly CacheWrapper _cacheWrapper = new CacheWrapper();


        public LantavoJobStorageCache()
        {
            LantavoJobItems = new CacheSet<LantavoJobItem>(_cacheWrapper);
            LantavoJobFiles = new CacheSet<LantavoJobFile>(_cacheWrapper);
            LantavoJobObjects = new CacheSet<LantavoJobObject>(_cacheWrapper);
        }


        /// <summary>
        /// Null passes through as null, which TrySaveCacheEntity reports as false.
        /// </summary>
        public static TEntity ConvertByDeepClone<TEntity>(TEntity entity)
            where TEntity : class, ILantavoDeepCloneWithoutParent<TEntity>
        {
            return entity != null
                       ? entity.DeepCloneWithoutParent()
                       : null;
        }

        /// <summary>
        /// With allExceptSpecified false it removes the given ids; with true it keeps only them.
        /// Null ids count as empty, so true then empties the cache. Example: cached 1, 2, 3 and ids
        /// {2, 4}: false removes 2 and warns about 4; true removes 1 and 3.
        /// </summary>
        public void RemoveJobItemsFromCache(IEnumerable<long> jobItemIds, bool allExceptSpecified)
        {
            jobItemIds = jobItemIds ?? new long[] { };

            IEnumerable<long> removedJobItemIds;
            using (_cacheWrapper.CacheLock.EnteredLockWrapper(LantavoReaderWriterLockSlimMode.UpgradeableRead))
            {
                var cachedJobItemIds = _cacheWrapper.CachedJobItems.Select(x => x.Id);

                // ToArray materializes the ids first, because the lazy query reads the list that
                // the removal below changes.
                var removeJobItemIdsInCache = (allExceptSpecified
                                                   ? cachedJobItemIds.Except(jobItemIds)
                                                   : cachedJobItemIds.Intersect(jobItemIds))
                    .ToArray();

                // When nothing matches, the write lock is not taken at all.
                if (removeJobItemIdsInCache.Any())
                {
                    using (_cacheWrapper.CacheLock.EnteredLockWrapper(LantavoReaderWriterLockSlimMode.Write))
                    {
                        removedJobItemIds = RemoveEntitiesFromCollection(removeJobItemIdsInCache, _cacheWrapper.CachedJobItems);
                    }
                }
                else
                {
                    removedJobItemIds = removeJobItemIdsInCache;
                }

                // These traces read the list while the upgradeable lock still keeps other threads
                // from changing it.
                LantavoTracer.TraceInfo("Removed jobs from cache. IDs: {0}. ({1} jobs in cache now.)", String.Join(", ", removedJobItemIds), _cacheWrapper.CachedJobItems.Count);
                LantavoTracer.TraceDebug("CachedJobItems: {0}. (Count={1})", String.Join(", ", _cacheWrapper.CachedJobItems.Select(x => x.Id)), _cacheWrapper.CachedJobItems.Count);
            }

            // The warning is raised only when specific ids were requested, and after the lock is
            // released; ids requested but not removed are reported as not found.
            if (!allExceptSpecified)
            {
                var notFoundJobItemIds = jobItemIds.Except(removedJobItemIds);
                if (notFoundJobItemIds.Any())
                {
                    LantavoTracer.TraceWarning("Jobs not found. IDs: {0}.", String.Join(", ", notFoundJobItemIds));
                }
            }
        }

        /// <summary>
        /// Matches by Id; the second callback passed to SingleOrFirstOrDefault traces the case
        /// where more than one entity has the same id.
        /// </summary>
        private static TEntity GetEntityFromCollection<TEntity>(long entityId, IEnumerable<TEntity> entityCollection)
            where TEntity : class, ILantavoEntityId
        {
            return
                LantavoNewToolsPortable.SingleOrFirstOrDefault(
                    entityCollection,
                    y =>
                    y.Id == entityId,
                    y =>
                    LantavoTracer.TraceThisCannotHappen(
                        "More than one {1} has {0}.",
                        LantavoNewToolsPortable.GetMemberNameAndValue(y, x => x.Id),
                        typeof(TEntity).Name));
        }

        /// <summary>
        /// Matches are copied to a list first because removing from entityCollection while
        /// enumerating it would break the enumeration. Null entries are skipped, and only ids whose
        /// Remove succeeded are returned.
        /// </summary>
        private static IEnumerable<long> RemoveEntitiesFromCollection<TEntity>(IEnumerable<long> entityIds, ICollection<TEntity> entityCollection)
            where TEntity : class, ILantavoEntityId
        {
            var removeEntities = entityCollection.Where(x => x != null && entityIds.Contains(x.Id)).ToList();
            var removedEntityIds = new List<long>();

            foreach (var removeEntity in removeEntities)
            {
                if (entityCollection.Remove(removeEntity))
                {
                    removedEntityIds.Add(removeEntity.Id);
                }
            }

            return removedEntityIds;
        }

        /// <summary>
        /// Disposes the shared wrapper, and with it the lock, once; later calls do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    if (_cacheWrapper != null)
                    {
                        _cacheWrapper.Dispose();
                    }
                }

                _disposed = true;
            }
        }

        private bool _disposed;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
