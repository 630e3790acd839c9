/*
 * Holds job templates in a static in-memory cache keyed by id. The cache is backed by the job
 * database when LantavoJobStorage reports it initialized, and by an XML file in the database
 * directory otherwise. Initialize must run first: it sets the file path, loads templates from
 * whichever store applies, and caches only visible templates of type Template or LastUsed, after
 * an optional fixup. All access goes through one reader-writer lock, and retrievals return deep
 * clones. In XML mode every store or update rewrites the whole file from the cache, so templates
 * that do not qualify are not kept in the file.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity.Core;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading;
using De.DorraRo;
using De.DorraRo.Model;
namespace De.Lantavo.Persistence
{
	public static class LantavoJobTemplateStorage
	{
		public const string JOBTEMPLATES_FILE_NAME = "jobtemplates.xml";
		/// <summary>
		/// Set by Initialize; ReadXmlFile and WriteXmlFile rely on it.
		/// </summary>
		private static string _targetXmlPath = null;
		/// <summary>
		/// Filled only in XML mode: taken from the file read, or built fresh when the file is
		/// missing or unreadable, and written back on every save.
		/// </summary>
		private static LantavoHeader _xmlHeader = null;
		/// <summary>
		/// Holds only templates accepted by IsCacheTemplate; in XML mode it is the entire content
		/// written to the file.
		/// </summary>
		private static readonly Dictionary<Guid, LantavoJobTemplate> _cache = new Dictionary<Guid, LantavoJobTemplate>();
		/// <summary>
		/// Retrievals take the read lock, while Initialize, stores, updates and subset calculation
		/// take the write lock. The lock is not recursive, so callbacks run under it must not call
		/// back into this class.
		/// </summary>
		private static readonly ReaderWriterLockSlim _syncLock = new ReaderWriterLockSlim();
		[LantavoTraceEntryExit]
		public static void Initialize(string databaseDirectory, Action<LantavoJobTemplate> performFixup)
		{
			LantavoJobTemplateStorage._targetXmlPath = LantavoHelperListXml<LantavoJobTemplate>.GetXmlFilePath(databaseDirectory, "jobtemplates.xml");
			LantavoJobTemplateStorage._syncLock.EnterWriteLock();
			try
			{
				IEnumerable<LantavoJobTemplate> enumerable;
				// In database mode the XML file is not read and _xmlHeader stays unset.
				if (LantavoJobStorage.DatabaseInitialized)
				{
					enumerable = LantavoJobStorage.RetrieveAllJobTemplates();
				}
				else
				{
					LantavoHelperListXml<LantavoJobTemplate> lantavoHelperListXml = LantavoJobTemplateStorage.ReadXmlFile();
					LantavoJobTemplateStorage._xmlHeader = (((lantavoHelperListXml != null) ? lantavoHelperListXml.XmlHeader : null) ?? LantavoHelperListXml<LantavoJobTemplate>.GetXmlHeader("jobtemplates.xml", 3));
					List<LantavoJobTemplate> list = (lantavoHelperListXml == null) ? null : lantavoHelperListXml.List;
					if (list == null)
					{
						list = new List<LantavoJobTemplate>();
					}
					enumerable = list;
				}
				foreach (LantavoJobTemplate lantavoJobTemplate in enumerable)
				{
					// Skips null entries and templates that do not qualify. Entries already cached
					// are kept, and a template with an id already present replaces the old one.
					if (lantavoJobTemplate != null && LantavoJobTemplateStorage.IsCacheTemplate(lantavoJobTemplate))
					{
						if (performFixup != null)
						{
							performFixup(lantavoJobTemplate);
						}
						LantavoJobTemplateStorage._cache[lantavoJobTemplate.Id] = lantavoJobTemplate;
					}
				}
			}
			finally
			{
				LantavoJobTemplateStorage._syncLock.ExitWriteLock();
			}
		}
		[LantavoTraceEntryExit]
		public static IReadOnlyList<LantavoJobTemplateSubset> CalculateJobTemplateSubsetList(Func<LantavoJobTemplate, bool> predicate)
		{
			if (predicate == null)
			{
				throw new ArgumentNullException("predicate");
			}
			LantavoJobTemplateStorage._syncLock.EnterWriteLock();
			IReadOnlyList<LantavoJobTemplateSubset> result;
			try
			{
				// The list is built before the lock is released, so predicate runs while every
				// other reader and writer is excluded.
				result = (from x in LantavoJobTemplateStorage._cache.Values
				where predicate(x)
				select new LantavoJobTemplateSubset(x)).ToList<LantavoJobTemplateSubset>();
			}
			finally
			{
				LantavoJobTemplateStorage._syncLock.ExitWriteLock();
			}
			return result;
		}
		[LantavoTraceEntryExit]
		public static void StoreJobTemplate(LantavoJobTemplate template)
		{
			if (template == null)
			{
				throw new ArgumentNullException("template");
			}
			LantavoJobTemplateStorage.DoStoreJobTemplate(template);
		}
		[LantavoTraceEntryExit]
		public static LantavoJobTemplate RetrieveJobTemplate(Guid templateId)
		{
			// Returns a deep clone, or null for an unknown id. Changes to the result do not reach
			// the cache until they are saved through StoreJobTemplate or an update method.
			return LantavoJobTemplateStorage.DoRetrieveJobTemplate(() => LantavoJobTemplateStorage.GetJobTemplateFromCache(templateId));
		}
		[LantavoTraceEntryExit]
		public static LantavoJobTemplate RetrieveFirstJobTemplate(Func<LantavoJobTemplate, bool> predicate)
		{
			if (predicate == null)
			{
				throw new ArgumentNullException("predicate");
			}
			// When several templates match, the dictionary's enumeration order decides which one
			// is returned.
			return LantavoJobTemplateStorage.DoRetrieveJobTemplate(() => LantavoJobTemplateStorage.GetFirstJobTemplateFromCache(predicate));
		}
		[LantavoTraceEntryExit]
		public static LantavoJobTemplateSubset UpdateJobTemplate(Guid templateId, Action<LantavoJobTemplate> performUpdate)
		{
			if (performUpdate == null)
			{
				throw new ArgumentNullException("performUpdate");
			}
			// Returns null when no cached template has this id, and performUpdate is then not
			// called.
			return LantavoJobTemplateStorage.DoUpdateJobTemplate(() => LantavoJobTemplateStorage.GetJobTemplateFromCache(templateId), performUpdate);
		}
		[LantavoTraceEntryExit]
		public static LantavoJobTemplateSubset UpdateFirstJobTemplate(Func<LantavoJobTemplate, bool> predicate, Action<LantavoJobTemplate> performUpdate)
		{
			if (predicate == null)
			{
				throw new ArgumentNullException("predicate");
			}
			if (performUpdate == null)
			{
				throw new ArgumentNullException("performUpdate");
			}
			return LantavoJobTemplateStorage.DoUpdateJobTemplate(() => LantavoJobTemplateStorage.GetFirstJobTemplateFromCache(predicate), performUpdate);
		}
		private static void DoStoreJobTemplate(LantavoJobTemplate template)
		{
			LantavoJobTemplateStorage._syncLock.EnterWriteLock();
			try
			{
				// In database mode the template is written first and the cached copy is re-read by
				// id, so the cache matches what the database holds.
				if (LantavoJobStorage.DatabaseInitialized)
				{
					LantavoJobStorage.StoreJobTemplate(template);
				}
				else
				{
					// In XML mode, temporary ids are fixed on the caller's object and a deep clone
					// is cached, so later changes by the caller do not reach the cache.
					template.FixTemporaryIdsOnObjectGraph();
				}
				if (LantavoJobTemplateStorage.IsCacheTemplate(template))
				{
					LantavoJobTemplate value = LantavoJobStorage.DatabaseInitialized ? LantavoJobStorage.RetrieveJobTemplateById(template.Id) : LantavoNewTools.DeepClone<LantavoJobTemplate>(template);
					LantavoJobTemplateStorage._cache[value.Id] = value;
				}
				else
				{
					// A template that is no longer visible, or is no user or last-used template, leaves the
					// cache, and with it the XML file.
					LantavoJobTemplateStorage._cache.Remove(template.Id);
				}
				// In XML mode the whole cache is rewritten after every store.
				if (!LantavoJobStorage.DatabaseInitialized)
				{
					LantavoJobTemplateStorage.WriteXmlFile();
				}
			}
			finally
			{
				LantavoJobTemplateStorage._syncLock.ExitWriteLock();
			}
		}
		private static LantavoJobTemplate DoRetrieveJobTemplate(Func<LantavoJobTemplate> getJobTemplateFromCache)
		{
			LantavoJobTemplate result = null;
			LantavoJobTemplateStorage._syncLock.EnterReadLock();
			try
			{
				LantavoJobTemplate lantavoJobTemplate = getJobTemplateFromCache();
				if (lantavoJobTemplate != null)
				{
					result = LantavoNewTools.DeepClone<LantavoJobTemplate>(lantavoJobTemplate);
				}
			}
			finally
			{
				LantavoJobTemplateStorage._syncLock.ExitReadLock();
			}
			return result;
		}
		private static LantavoJobTemplateSubset DoUpdateJobTemplate(Func<LantavoJobTemplate> getJobTemplateFromCache, Action<LantavoJobTemplate> performUpdate)
		{
			LantavoJobTemplateSubset result = null;
			LantavoJobTemplateStorage._syncLock.EnterWriteLock();
			try
			{
				LantavoJobTemplate lantavoJobTemplate = getJobTemplateFromCache();
				if (lantavoJobTemplate != null)
				{
					// performUpdate changes the cached instance itself while the write lock is
					// held. In database mode the changed object is stored but not re-read.
					performUpdate(lantavoJobTemplate);
					if (LantavoJobStorage.DatabaseInitialized)
					{
						LantavoJobStorage.StoreJobTemplate(lantavoJobTemplate);
					}
					// A template that stops qualifying leaves the cache; one that still qualifies
					// stays in it as the same instance.
					if (!LantavoJobTemplateStorage.IsCacheTemplate(lantavoJobTemplate))
					{
						LantavoJobTemplateStorage._cache.Remove(lantavoJobTemplate.Id);
					}
					if (!LantavoJobStorage.DatabaseInitialized)
					{
						LantavoJobTemplateStorage.WriteXmlFile();
					}
					result = new LantavoJobTemplateSubset(lantavoJobTemplate);
				}
			}
			finally
			{
				LantavoJobTemplateStorage._syncLock.ExitWriteLock();
			}
			return result;
		}
		private static LantavoJobTemplate GetJobTemplateFromCache(Guid templateId)
		{
			LantavoJobTemplate result;
			LantavoJobTemplateStorage._cache.TryGetValue(templateId, out result);
			return result;
		}
		private static LantavoJobTemplate GetFirstJobTemplateFromCache(Func<LantavoJobTemplate, bool> predicate)
		{
			return LantavoJobTemplateStorage._cache.Values.FirstOrDefault(x => predicate(x));
		}
		private static bool IsCacheTemplate(LantavoJobTemplate template)
		{
			// Requires JobItem to be non-null. A visible LastUsed template qualifies; a hidden
			// Template does not.
			return (template.TemplateType == LantavoTemplateType.Template || template.TemplateType == LantavoTemplateType.LastUsed) && template.JobItem.IsVisible;
		}
		private static LantavoHelperListXml<LantavoJobTemplate> ReadXmlFile()
		{
			LantavoHelperListXml<LantavoJobTemplate> result;
			try
			{
				result = LantavoHelperListXml<LantavoJobTemplate>.DeserializeFromXmlFile(LantavoJobTemplateStorage._targetXmlPath);
			}
			catch (SerializationException exception)
			{
				// Only a SerializationException becomes null, which makes Initialize start with an
				// empty list and a fresh header.
				LantavoTracer.TraceExceptionMessageAndType(exception);
				result = null;
			}
			return result;
		}
		private static void WriteXmlFile()
		{
			try
			{
				// Serializes a snapshot of all cached values together with the stored header.
				LantavoHelperListXml<LantavoJobTemplate>.SerializeIntoXmlFile(LantavoJobTemplateStorage._targetXmlPath, LantavoJobTemplateStorage._xmlHeader, LantavoJobTemplateStorage._cache.Values.ToList<LantavoJobTemplate>());
			}
			catch (SerializationException ex)
			{
				LantavoTracer.TraceExceptionMessageAndType(ex);
				// Rethrown as UpdateException with the original exception as its inner exception.
				throw new UpdateException(ex.Message, ex);
			}
		}
	}
}
