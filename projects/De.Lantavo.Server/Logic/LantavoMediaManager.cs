/*
 * Keeps a server-side view of the media definitions of each printer media group. It reads media
 * and media-template XML files through the media storage. It caches full media objects and
 * per-group subset lists in four MemoryCache instances, and writes user changes back before
 * patching those caches. Most public calls throw until Initialize has run, which hooks target
 * changes, collects the expected system print-mode tags and builds a query over media loaded in
 * printer feeders. Reads go cache first, then rebuild a group's subset list from the printer's
 * media folder, then read a single XML file. Change paths end in CompleteMediaChanged, which
 * notifies client sessions and raises MediaInfosChanged.
 */
using De.DorraRo;
using De.DorraRo.FileSystem;
using De.DorraRo.Localization;
using De.DorraRo.Model;
using De.Lantavo.Printer;
using Ninject;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.Caching;
using System.Threading;
using System.Threading.Tasks;

namespace De.Lantavo.Server.Logic
{
	/// <summary>
	/// Implementiert ILantavoMediaManager.
	/// Wird via Constructor Injection mit Ninject instanziiert und erhält die Abhängigkeiten entsprechend übergeben.
	/// Entweder direkt oder mit InjectAttribute
	/// </summary>
	public class LantavoMediaManager : ILantavoMediaManager, IDisposable
	{
#region constants
		/// <summary>
		/// Flag mask of target changes after which the loaded-media ids are recomputed.
		/// TargetManager_TargetChanged reacts when the change type shares at least one bit with it,
		/// so a change that is only TagsChanged also qualifies.
		/// </summary>
		private const LantavoTargetChangeTypes TARGET_CHANGES_TO_UPDATE_MEDIA_IS_LOADED = LantavoTargetChangeTypes.Added | LantavoTargetChangeTypes.DisplayNameChanged | LantavoTargetChangeTypes.TagsChanged;
		/// <summary>
		/// StoreNewMedia fills the placeholder with a new GUID, so each new user media gets its own
		/// file name in the destination folder.
		/// </summary>
		private const string USER_MEDIA_FILE_NAME_FORMAT = "UserMedia {0}.XML";
		/// <summary>
		/// Extension passed to LantavoNewTools.EnumerateFiles when ProcessPackage scans the
		/// template and package folders.
		/// </summary>
		private const string FILE_EXTENSION_XML = "XML";
		#endregion

		#region Attirbutes
		/// <summary>
		/// Full media objects keyed "groupId-mediaId", e.g. "7-100201". Filled by cache rebuilds
		/// and single-file loads; file change monitors evict an entry when its XML file changes.
		/// </summary>
		private MemoryCache _mediaInfoCache;
		/// <summary>
		/// Full template media keyed "groupId-mediaType-mediaSubType"; CreateMediaByTemplate
		/// deep-clones entries taken from here.
		/// </summary>
		private MemoryCache _mediaTemplateCache;
		/// <summary>
		/// One List of LantavoMediaInfoSubset per media group, keyed by the group id as an
		/// invariant string. The Add/Remove/Update helpers mutate these lists in place under
		/// _mediaInfoSubsetsLock.
		/// </summary>
		private MemoryCache _mediaInfoSubsetByGroupIdCache;
		/// <summary>
		/// One List of template subsets per media group, with the same key scheme as the media
		/// subset cache; filled by RebuildTemplateCacheForGroupId.
		/// </summary>
		private MemoryCache _mediaTemplateSubsetByGroupIdCache;
		/// <summary>
		/// Guards the media subset lists. It supports recursion because UpdateInMediaSubsetCache
		/// holds the write lock while AddToMediaSubsetCache enters it again; without recursion that
		/// nested EnterWriteLock would throw LockRecursionException.
		/// </summary>
		private ReaderWriterLockSlim _mediaInfoSubsetsLock;

		/// <summary>
		/// Set once at the end of the first Initialize and checked at the top of most public
		/// methods.
		/// </summary>
		private bool _initialized;

		private ILantavoMediaStorage _mediaStorage;
		private ILantavoTargetManager _targetManager;
		private ILantavoSessionManager _sessionManager;
		private ILantavoTagManager _tagManager;
		private ILantavoPrinterModuleManager _printerModuleManager;
		private ILantavoSettingManager _settingManager;
		/// <summary>
		/// Ids of the system-type print-mode tags, gathered in Initialize. HasAllRequiredTags
		/// rejects media whose versions do not cover all of them, so every cache rebuild depends on
		/// Initialize having run.
		/// </summary>
		private List<int> _expectedSystemTags;
		/// <summary>
		/// Deferred LINQ query over the feeders of installed printers that share a media group; it
		/// is never materialized, so each Contains call re-reads the current feeder state. Stays
		/// null when Initialize finds no host printer, and then IsLoaded is never set.
		/// </summary>
		private IEnumerable<string> _loadedMediaIds;
		private ILantavoFileTransferManager _fileTransferManager;

		public bool Initialized
		{
			get { return _initialized; }
		}

		/// <summary>
		/// Floor and memory for generated media ids: GetNewMediaId returns more than both the last
		/// id it handed out and the highest id found in the group, starting above 100000.
		/// </summary>
		private long _lastMediaId = 100000L;

		#endregion

		#region Constructor
		/// <summary>
		/// Ninject picks this constructor. All six dependencies are required, and a null throws
		/// ArgumentNullException before any field is set; the file transfer manager arrives later
		/// through Initialize.
		/// </summary>
		[Inject()]
		public LantavoMediaManager(ILantavoMediaStorage mediaStorage, ILantavoTargetManager targetManager, ILantavoSessionManager sessionManager, ILantavoTagManager tagManager, ILantavoSettingManager settingManager, ILantavoPrinterModuleManager printerModuleManager)
		{
			if (mediaStorage == null)
			{
				throw new ArgumentNullException("mediaStorage");
			}
			if (targetManager == null)
			{
				throw new ArgumentNullException("targetManager");
			}
			if (tagManager == null)
			{
				throw new ArgumentNullException("tagManager");
			}
			if (sessionManager == null)
			{
				throw new ArgumentNullException("sessionManager");
			}
			if (settingManager == null)
			{
				throw new ArgumentNullException("settingManager");
			}
			if (printerModuleManager == null)
			{
				throw new ArgumentNullException("printerModuleManager");
			}

			_mediaStorage = mediaStorage;
			_targetManager = targetManager;
			_tagManager = tagManager;
			_sessionManager = sessionManager;
			_settingManager = settingManager;
			_printerModuleManager = printerModuleManager;

			// A fresh GUID suffix gives each manager instance its own distinctly named MemoryCache
			// instances.
			var suffix = Guid.NewGuid().ToString();

			_mediaInfoCache = new MemoryCache("mediaInfoCache" + suffix);
			_mediaTemplateCache = new MemoryCache("mediaTemplateCache" + suffix);
			_mediaInfoSubsetByGroupIdCache = new MemoryCache("mediaInfoSubsetByGroupId" + suffix);
			_mediaTemplateSubsetByGroupIdCache = new MemoryCache("_mediaTemplateSubsetByGroupIdCache" + suffix);

			_mediaInfoSubsetsLock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);

			// Registers this instance on the target manager; the subscription to TargetChanged in
			// the other direction is made only in Initialize.
			_targetManager.MediaManager = this;
		}
		#endregion

		#region ILantavoMediaManager

		/// <summary>
		/// Must run exactly once before the other members, and a second call throws. It keeps the
		/// transfer manager, subscribes to target changes, reads the expected tags and builds the
		/// loaded-media query if a host printer exists. It then sets the flag and refreshes media
		/// zooms. The flag must be set before RefreshHostPrinterMediaZooms because that calls
		/// GetMediaInfoSubsetsByTargetId, which throws while uninitialized.
		/// </summary>
		[LantavoTraceEntryExit()]
		public void Initialize(ILantavoFileTransferManager fileTransferManager)
		{
			if (_initialized)
			{
				throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(DorraRoResource.SingletonAlreadyInitialized, GetType().FullName));
			}
			if (fileTransferManager == null)
			{
				throw new ArgumentNullException("fileTransferManager");
			}
			_fileTransferManager = fileTransferManager;

			_targetManager.TargetChanged += TargetManager_TargetChanged;

			// Must be filled before any cache rebuild, because HasAllRequiredTags iterates this
			// list.
			_expectedSystemTags = _tagManager.PrintModeTags.Where(x => x.TagType == LantavoTagType.System).Select(x => x.Id).ToList();

			var installedPrinter = _targetManager.HostPrinter;
			if (installedPrinter != null)
			{
				// Initialize _loadedMediaIds
				var installedPrintersWithSameTemplate = _targetManager.InstalledPrinters.Where(x => x.Template.MediaGroupId == installedPrinter.Template.MediaGroupId);

				var feedersWithMedia = installedPrintersWithSameTemplate.SelectMany(x => x.PrinterStateInfo.Feeders).Where(y => y.Installed.Installed);

				_loadedMediaIds = feedersWithMedia.Select(x => x.LoadedMedia.MediaIdBidi.MediaId).Distinct();
			}

			_initialized = true;

			RefreshHostPrinterMediaZooms();
		}

		/// <summary>
		/// Resolves the version path for one media/print-mode pair: the group's printer media
		/// manager builds it from the full media info, taken from the cache or read from file. An
		/// unknown media id and an InvalidOperationException from the printer media manager both
		/// reach the caller as ArgumentException.
		/// </summary>
		[LantavoTraceEntryExit()]
		public LantavoMediaPrintModeVersionPath GetMediaPrintModeVersionPath(LantavoMediaPrintModeIdentifier mediaPrintModeIdentifier)
		{
			if (mediaPrintModeIdentifier == null)
			{
				throw new ArgumentNullException("mediaPrintModeIdentifier");
			}
			if (!_initialized)
			{
				throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(DorraRoResource.SingletonNotInitialized, GetType().FullName));
			}

			var pMediaManager = _printerModuleManager.GetPrinterMediaManager(mediaPrintModeIdentifier.MediaGroupId);

			// Goes through the private cache-first lookup, which may read the XML file and rebuild
			// the group's subset list.
			LantavoMediaInfo mediaInfo = GetMediaInfo(mediaPrintModeIdentifier.MediaGroupId, mediaPrintModeIdentifier.MediaId);
			if (mediaInfo == null)
			{
				throw new ArgumentException(LantavoNewToolsPortable.ExceptionFormat("No media found for id {0} in group {1}", mediaPrintModeIdentifier.MediaId, mediaPrintModeIdentifier.MediaGroupId));
			}

			LantavoMediaPrintModeVersionPath path = null;
			try
			{
				path = pMediaManager.CreateMediaPrintModeVersionPath(mediaInfo, mediaPrintModeIdentifier.PrintModeId, mediaPrintModeIdentifier.PrintModeVersionId);
			}
			catch (InvalidOperationException)
			{
				// The original exception is not attached to the ArgumentException.
				throw new ArgumentException("Couldn't create media printmode version path.");
			}

			return path;
		}

		/// <summary>
		/// Reads the media and print-mode identifiers that the job area of the object's panel
		/// currently uses and forwards them to the identifier overload. The object must belong to a
		/// panel that has a job area.
		/// </summary>
		[LantavoTraceEntryExit()]
		public LantavoMediaPrintModeVersionPath GetMediaPrintModeVersionPath(LantavoJobObject jobObject)
		{
			if (jobObject == null)
			{
				throw new ArgumentNullException("jobObject");
			}
			if (jobObject.JobPanel == null || jobObject.JobPanel.JobArea == null)
			{
				throw new ArgumentException("Job object has no parent", "jobObject");
			}
			if (!_initialized)
			{
				throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(DorraRoResource.SingletonNotInitialized, GetType().FullName));
			}

			var jobArea = jobObject.JobPanel.JobArea;
			var mediaPrintModeIdentifier = new LantavoMediaPrintModeIdentifier
			{
				MediaGroupId = jobArea.UsedMediaIdentifier.MediaGroupId,
				MediaId = jobArea.UsedMediaIdentifier.MediaId,
				ColorantType = jobArea.UsedMediaIdentifier.ColorantType,
				PrintModeId = jobArea.UsedPrintModeIdentifier.PrintModeId,
				PrintModeVersionId = jobArea.UsedPrintModeIdentifier.PrintModeVersionId,
			};

			return GetMediaPrintModeVersionPath(mediaPrintModeIdentifier);
		}

		/// <summary>
		/// Maps an installed-printer target to its template's media group and returns that group's
		/// sorted subsets. A target that is not an installed printer throws
		/// InvalidOperationException.
		/// </summary>
		[LantavoTraceEntryExit()]
		public IEnumerable<LantavoMediaInfoSubset> GetMediaInfoSubsetsByTargetId(long targetId)
		{
			if (!_initialized)
			{
				throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(DorraRoResource.SingletonNotInitialized, GetType().FullName));
			}

			var printer = _targetManager.GetTarget(targetId) as LantavoInstalledPrinter;
			if (printer == null)
			{
				throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(DorraRoResource.NoHostprinter, GetType().FullName));
			}

			return GetMediaInfoSubsetsByMediaGroupId(printer.Template.MediaGroupId);
		}

		/// <summary>
		/// Returns a sorted copy of the group's cached subset list, loading it from the media
		/// folder on a cache miss. Each subset's IsLoaded flag is set from the loaded-media ids
		/// first, when those exist. Callers get a new List, so sorting or changing it leaves the
		/// cached order alone, but the subset objects are shared with the cache. When no list can
		/// be built, an error is traced and an empty list is returned.
		/// </summary>
		[LantavoTraceEntryExit()]
		public IEnumerable<LantavoMediaInfoSubset> GetMediaInfoSubsetsByMediaGroupId(long mediaGroupId)
		{
			if (!_initialized)
			{
				throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(DorraRoResource.SingletonNotInitialized, GetType().FullName));
			}

			var mediaSubsets = new List<LantavoMediaInfoSubset>();

			var mediaList = GetMediaSubsetCacheOrRebuild(mediaGroupId);

			if (mediaList != null)
			{
				_mediaInfoSubsetsLock.EnterReadLock();
				try
				{
					// A media shows as loaded when any installed feeder of a printer in the host
					// printer's group reports its media id string.
					if (_loadedMediaIds != null)
					{
						foreach (var mediaSubset in mediaList)
						{
							mediaSubset.IsLoaded = _loadedMediaIds.Contains(mediaSubset.Identifier.GetMediaIdAsString());
						}
					}

					mediaSubsets.AddRange(mediaList);
					// Uses CompareMediaInfoSubsetsByMediaGroupIdAndMediaIdAndMediaType; a worked
					// case is given there.
					mediaSubsets.Sort(CompareMediaInfoSubsetsByMediaGroupIdAndMediaIdAndMediaType);
				}
				finally
				{
					_mediaInfoSubsetsLock.ExitReadLock();
				}
			}
			else
			{
				LantavoTracer.TraceError("No media subset in cache after explicit load. This shouldn't happen!");
			}

			return mediaSubsets;
		}

		/// <summary>
		/// Replaces all user tags of a media with the given ones; an empty sequence clears them.
		/// The media is then written through storage, its subset is rebuilt in the cache and
		/// clients are notified. Unknown ids throw ArgumentException.
		/// </summary>
		[LantavoTraceEntryExit()]
		public void SetUserMediaTags(long mediaId, long mediaGroupId, IEnumerable<int> tags)
		{
			if (tags == null)
			{
				throw new ArgumentNullException("tags");
			}
			if (!_initialized)
			{
				throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(DorraRoResource.SingletonNotInitialized, GetType().FullName));
			}

			var mediaInfo = GetMediaInfo(mediaGroupId, mediaId);
			if (mediaInfo == null)
			{
				throw new ArgumentException(LantavoNewToolsPortable.ExceptionFormat("No media found for id {0} in group {1}", mediaId, mediaGroupId));
			}

			// Cleared and refilled in place, so the object held in the media cache carries the new
			// tags too.
			mediaInfo.UserTags.Clear();
			mediaInfo.UserTags.AddRange(tags);

			// The store call runs inside Task.Run, and its task is handed to WaitNot with a label
			// naming this call site. The subset cache below is patched from the in-memory object,
			// not from the written file.
			Task.Run(() =>
			{
				return _mediaStorage.Store(mediaInfo, mediaGroupId);
			}).WaitNot("SetUserMediaTags->_mediaStorage.Store");

			UpdateInMediaSubsetCache(mediaInfo, mediaGroupId);
			CompleteMediaChanged(mediaGroupId);
		}

		/// <summary>
		/// The dictionary maps a user tag id to a print-mode id, so a tag points to one print mode
		/// while a print mode can collect several tags. Every print mode in every version and
		/// colorant compatibility first gets an empty tag list. Each print mode named as a value
		/// then receives all keys pointing to it. Example: {1→10, 2→10, 3→20} gives mode 10 tags
		/// [1, 2], mode 20 tag [3], and every other mode none.
		/// </summary>
		[LantavoTraceEntryExit()]
		public void SetUserPrintModeTags(LantavoMediaIdentifier mediaIdentifier, IDictionary<int, int> printModeForTag)
		{
			if (mediaIdentifier == null)
			{
				throw new ArgumentNullException("mediaIdentifier");
			}
			if (printModeForTag == null)
			{
				throw new ArgumentNullException("printModeForTag");
			}
			if (!_initialized)
			{
				throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(DorraRoResource.SingletonNotInitialized, GetType().FullName));
			}

			var mediaInfo = GetMediaInfo(mediaIdentifier.MediaGroupId, mediaIdentifier.MediaId);
			if (mediaInfo == null)
			{
				throw new ArgumentException(LantavoNewToolsPortable.ExceptionFormat("No media found for id {0} in group {1}", mediaIdentifier.MediaId, mediaIdentifier.MediaGroupId));
			}

			// Deferred query, enumerated twice below; both passes walk the same collections and so
			// touch the same print-mode instances.
			var printModes = mediaInfo.MediaInfoVersions.SelectMany(current => current.MediaColorantCompatibilities).SelectMany(current => current.PrintModes);

			foreach (var printMode in printModes)
			{
				printMode.UserTags = new List<int>();
			}

			foreach (var printMode in printModes.Where(current => printModeForTag.Values.Contains(current.Id)))
			{
				var tagsForPrintMode = printModeForTag.Where(currentPair => currentPair.Value == printMode.Id).Select(currentPair => currentPair.Key);

				printMode.UserTags.AddRange(tagsForPrintMode);
			}

			Task.Run(() =>
			{
				return _mediaStorage.Store(mediaInfo, mediaIdentifier.MediaGroupId);
			}).WaitNot("SetUserPrintModeTags->_mediaStorage.Store");

			UpdateInMediaSubsetCache(mediaInfo, mediaIdentifier.MediaGroupId);
			CompleteMediaChanged(mediaIdentifier.MediaGroupId);
		}

		/// <summary>
		/// Returns the cached template subset list for a group, rebuilding it from the printer's
		/// template folder on a miss. The cached list object itself is returned, unsorted. An empty
		/// list is returned when no printer info matches the group or no template passes the tag
		/// check.
		/// </summary>
		[LantavoTraceEntryExit()]
		public IEnumerable<LantavoMediaInfoSubset> GetMediaTemplateSubsetsByMediaGroupId(long mediaGroupId)
		{
			if (!_initialized)
			{
				throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(DorraRoResource.SingletonNotInitialized, GetType().FullName));
			}

			var mediaSubsets = (List<LantavoMediaInfoSubset>)_mediaTemplateSubsetByGroupIdCache[mediaGroupId.ToString(CultureInfo.InvariantCulture)];
			if (mediaSubsets == null)
			{
				LantavoTracer.TraceInfo("Cache-Miss template subsets for media group ID {0}. Reading from file instead.", mediaGroupId);

				RebuildTemplateCacheForGroupId(mediaGroupId);

				mediaSubsets = (List<LantavoMediaInfoSubset>)_mediaTemplateSubsetByGroupIdCache[mediaGroupId.ToString(CultureInfo.InvariantCulture)];
			}

			return mediaSubsets ?? new List<LantavoMediaInfoSubset>();
		}

		/// <summary>
		/// Restricts a printer's template subsets to the media types of its available slots. Each
		/// slot's MediaType is turned into an invariant-culture string and compared with the
		/// template's MediaTypeParameter, so slot type 3 matches parameter "3". Without slot
		/// information all templates are returned; a missing printer or template yields an empty
		/// list.
		/// </summary>
		[LantavoTraceEntryExit()]
		public IEnumerable<LantavoMediaInfoSubset> GetMediaTemplateSubsetsByTargetId(long targetId)
		{
			if (!_initialized)
			{
				throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(DorraRoResource.SingletonNotInitialized, GetType().FullName));
			}

			IEnumerable<LantavoMediaInfoSubset> mediaSubsets = null;
			var printer = _targetManager.GetTarget(targetId) as LantavoInstalledPrinter;

			if (printer != null)
			{
				var template = printer.Template;

				if (template != null)
				{
					var availableMediaTypeSlots = printer.AvailableMediaTypeSlots?.Select(x => x.MediaType.ToString(CultureInfo.InvariantCulture)).ToList();

					if (availableMediaTypeSlots != null)
					{
						// The Where is deferred, so the filter runs only when the caller
						// enumerates the result.
						mediaSubsets = GetMediaTemplateSubsetsByMediaGroupId(template.MediaGroupId).Where(x => availableMediaTypeSlots.Contains(x.MediaType.MediaTypeParameter));
					}
					else
					{
						// Im Zweifelsfall zeigen wir alle Medien an
						mediaSubsets = GetMediaTemplateSubsetsByMediaGroupId(template.MediaGroupId);
						LantavoTracer.TraceWarning("Could not filter media templates, because no media slots detected for targetId={0}. Showing all templates instead.", targetId);
					}
				}
				else
				{
					LantavoTracer.TraceWarning("No template-object found for printer with targetId={0}.", targetId);
				}
			}
			else
			{
				LantavoTracer.TraceWarning("Printer with targetId={0} not found.", targetId);
			}
			if (mediaSubsets == null)
			{
				mediaSubsets = new List<LantavoMediaInfoSubset>();
			}

			return mediaSubsets;
		}

		/// <summary>
		/// Reserves a new media id in the group of the target's template; GetNewMediaId shows how
		/// it is derived. Each call advances the id counter, even if the id is never used. Returns
		/// 0 when the target is not an installed printer or has no template.
		/// </summary>
		public long GetUniqueMediaIdForTarget(long targetId)
		{
			if (!_initialized)
			{
				throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(DorraRoResource.SingletonNotInitialized, GetType().FullName));
			}

			long uniqueMediaId = 0;

			// find printer for target id
			var printer = _targetManager.GetTarget(targetId) as LantavoInstalledPrinter;
			if (printer != null)
			{
				var template = printer.Template;
				if (template != null)
				{
					uniqueMediaId = GetNewMediaId(template.MediaGroupId);
				}
			}
			return uniqueMediaId;
		}

		/// <summary>
		/// Uses only the group id and media id of the identifier, so fields such as ColorantType
		/// play no part. Returns null when neither the cache nor the group's subset list knows the
		/// media.
		/// </summary>
		public LantavoMediaInfo GetMediaInfo(LantavoMediaIdentifier identifier)
		{
			if (!_initialized)
			{
				throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(DorraRoResource.SingletonNotInitialized, GetType().FullName));
			}
			if (identifier == null)
			{
				throw new ArgumentNullException("identifier");
			}

			return GetMediaInfo(identifier.MediaGroupId, identifier.MediaId);
		}

		/// <summary>
		/// Applies display name, favorite flag and order, each only when it differs. The name
		/// changes only for user-created media and only for a non-blank value, so passing null
		/// keeps it. Nothing is stored or announced unless at least one value changed.
		/// </summary>
		[LantavoTraceEntryExit()]
		public void ChangeMedia(long mediaId, long mediaGroupId, string newName, bool isFavorite, int order)
		{
			if (!_initialized)
			{
				throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(DorraRoResource.SingletonNotInitialized, GetType().FullName));
			}

			var mediaInfoToChange = GetMediaInfo(mediaGroupId, mediaId);
			if (mediaInfoToChange == null)
			{
				throw new ArgumentException(LantavoNewToolsPortable.ExceptionFormat("No media found for id {0} in group {1}", mediaId, mediaGroupId));
			}

			var changed = false;

			if (mediaInfoToChange.Creator == LantavoMediaCreator.User &&
				!string.IsNullOrWhiteSpace(newName) && mediaInfoToChange.DisplayName != newName)
			{
				mediaInfoToChange.DisplayName = newName;
				changed = true;
			}

			if (mediaInfoToChange.IsFavorite != isFavorite)
			{
				mediaInfoToChange.IsFavorite = isFavorite;
				changed = true;
			}

			if (mediaInfoToChange.Order != order)
			{
				mediaInfoToChange.Order = order;
				changed = true;
			}

			if (changed)
			{
				Task.Run(() =>
				{
					return _mediaStorage.Store(mediaInfoToChange, mediaGroupId);
				}).WaitNot("ChangeMedia->_mediaStorage.Store");

				UpdateInMediaSubsetCache(mediaInfoToChange, mediaGroupId);
				// If the last favorite was just cleared, this calls ChangeMedia again with
				// isFavorite true for the first sorted medium. That nested call finds the new
				// favorite in the refreshed subsets on its own check and stops, so the recursion
				// goes one level deep.
				AssureMediaGroupHasAtLeastOneFavorite(mediaGroupId);
				CompleteMediaChanged(mediaGroupId);
			}
		}

		/// <summary>
		/// Sets the display name for any creator and to any value, null and empty included, then
		/// stores and refreshes. Unlike ChangeMedia it checks neither equality nor creator.
		/// </summary>
		[LantavoTraceEntryExit()]
		public void RenameMedia(long mediaId, long mediaGroupId, string newName)
		{
			if (!_initialized)
			{
				throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(DorraRoResource.SingletonNotInitialized, GetType().FullName));
			}

			var mediaInfo = GetMediaInfo(mediaGroupId, mediaId);
			if (mediaInfo == null)
			{
				throw new ArgumentException(LantavoNewToolsPortable.ExceptionFormat("No media found for id {0} in group {1}", mediaId, mediaGroupId));
			}

			mediaInfo.DisplayName = newName;

			Task.Run(() =>
			{
				return _mediaStorage.Store(mediaInfo, mediaGroupId);
			}).WaitNot("RenameMedia->_mediaStorage.Store");

			UpdateInMediaSubsetCache(mediaInfo, mediaGroupId);
			CompleteMediaChanged(mediaGroupId);
		}

		/// <summary>
		/// Only user-created media can be deleted; other creators throw ArgumentException. Storage
		/// removes the media first, then its subset leaves the cache. If it was the only favorite,
		/// the first remaining medium becomes favorite before clients are notified.
		/// </summary>
		[LantavoTraceEntryExit()]
		public void DeleteMedia(long mediaId, long mediaGroupId)
		{
			if (!_initialized)
			{
				throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(DorraRoResource.SingletonNotInitialized, GetType().FullName));
			}

			var mediaInfo = GetMediaInfo(mediaGroupId, mediaId);
			if (mediaInfo == null)
			{
				throw new ArgumentException(LantavoNewToolsPortable.ExceptionFormat("No media found for id {0} in group {1}", mediaId, mediaGroupId));
			}

			if (mediaInfo.Creator != LantavoMediaCreator.User)
			{
				throw new ArgumentException(LantavoNewToolsPortable.ExceptionFormat("No user medium {0}, {1}", mediaInfo.DisplayName, mediaInfo.Creator));
			}

			// Called directly, not through Task.Run as the Store calls in this class are.
			_mediaStorage.Delete(mediaInfo, mediaGroupId);

			RemoveFromMediaSubsetCache(mediaInfo, mediaGroupId);
			AssureMediaGroupHasAtLeastOneFavorite(mediaGroupId);
			CompleteMediaChanged(mediaGroupId);
		}

		/// <summary>
		/// Copies an existing media into a new user media in the same folder as the source file.
		/// The deep clone uses the printer media manager's known types, and StoreNewMedia assigns
		/// the new id, name, file and creator. newMediaTypeBidi is not applied; a non-empty value
		/// only traces a warning. Returns the new media id.
		/// </summary>
		[LantavoTraceEntryExit()]
		public long CloneMedia(long mediaId, long mediaGroupId, string newMediaName, string newMediaTypeBidi, bool isFavorite, int order)
		{
			if (!_initialized)
			{
				throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(DorraRoResource.SingletonNotInitialized, GetType().FullName));
			}

			var mediaInfo = GetMediaInfo(mediaGroupId, mediaId);
			if (mediaInfo == null)
			{
				throw new ArgumentException(LantavoNewToolsPortable.ExceptionFormat("No media found for id {0} in group {1}", mediaId, mediaGroupId));
			}

			var printerMediaManager = _printerModuleManager.GetPrinterMediaManager(mediaGroupId);
			if (printerMediaManager == null)
			{
				throw new ArgumentException(LantavoNewToolsPortable.ExceptionFormat("No media manager found for group {0}", mediaGroupId));
			}

			var knownTypes = printerMediaManager.RetrieveKnownTypes();
			var newMedia = mediaInfo.DeepClone(knownTypes);
			if (!string.IsNullOrEmpty(newMediaTypeBidi))
			{
				LantavoTracer.TraceWarning("{0} should be null or empty!", "newMediaTypeBidi");
			}

			StoreNewMedia(mediaGroupId, newMediaName, isFavorite, order, newMedia, Path.GetDirectoryName(mediaInfo.PhysicalPath));

			CompleteMediaChanged(mediaGroupId);
			RefreshHostPrinterMediaZooms();

			return newMedia.MediaId;
		}

		/// <summary>
		/// Creates a new user media from the template matching the type and subtype in the
		/// printer's group and stores it in the template's media folder. The new media is ordered
		/// after the existing ones. Returns its media id.
		/// </summary>
		[LantavoTraceEntryExit()]
		public long CloneMediaByTemplate(long printerId, string mediaTypeParameter, string mediaSubtypeParameter, string newMediaName, bool isFavorite)
		{
			if (!_initialized)
			{
				throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(DorraRoResource.SingletonNotInitialized, GetType().FullName));
			}

			// Null when the printer, its template or a matching template media is missing; that
			// becomes an ArgumentException here.
			LantavoMediaInfo newMedia = CreateMediaByTemplate(printerId, mediaTypeParameter, mediaSubtypeParameter);
			if (newMedia == null)
			{
				throw new ArgumentException(LantavoNewToolsPortable.ExceptionFormat("No media found for printer-id {0}, media-type {1} and media-sub-type", printerId, mediaTypeParameter, mediaSubtypeParameter));
			}

			var printer = _targetManager.GetTarget(printerId) as LantavoInstalledPrinter;
			if (printer == null)
			{
				throw new ArgumentException(LantavoNewToolsPortable.ExceptionFormat("No printer found for printer-id {0}", printerId));
			}

			var template = printer.Template;
			if (template == null)
			{
				throw new ArgumentException(LantavoNewToolsPortable.ExceptionFormat("No template found for installed printer {0}", printer.DisplayName));
			}

			// With 4 media in the group the new one gets order 5. GetMediaInfoSubsetsByTargetId
			// loads the group list first if it is not cached.
			var order = GetMediaInfoSubsetsByTargetId(printer.Id).Count() + 1;

			StoreNewMedia(template.MediaGroupId, newMediaName, isFavorite, order, newMedia, template.MediaPath);

			CompleteMediaChanged(template.MediaGroupId);
			RefreshHostPrinterMediaZooms();

			return newMedia.MediaId;
		}

		/// <summary>
		/// Reads every media file of the media templates folder with the media manager of the group and writes it
		/// again in the current format; files that cannot be read are left as they are.
		/// </summary>
		[LantavoTraceEntryExit()]
		public IEnumerable<string> UpgradeExistingMediaToLatestVersion(string mediaTemplatesPath, long mediaGroupId)
		{
			// Needs neither Initialize nor the caches. Returns the paths that were rewritten, or
			// an empty list when the group has no printer media manager or the folder does not
			// exist.
			var upgradedFiles = new List<string>();
			var printerMediaManager = _printerModuleManager.GetPrinterMediaManager(mediaGroupId);
			if (printerMediaManager == null || !Directory.Exists(mediaTemplatesPath))
			{
				return upgradedFiles;
			}

			// On Windows a three-letter pattern such as "*.XML" also matches longer extensions
			// like ".xmlx", so the extension is compared again exactly, ignoring case.
			foreach (var mediaFile in Directory.GetFiles(mediaTemplatesPath, "*.XML").Where(x => string.Equals(Path.GetExtension(x), ".XML", StringComparison.OrdinalIgnoreCase)))
			{
				var mediaInfo = _mediaStorage.ReadMediaFromFile(mediaFile, printerMediaManager);
				if (mediaInfo != null)
				{
					_mediaStorage.WriteMediaToFile(mediaFile, printerMediaManager, mediaInfo);
					upgradedFiles.Add(mediaFile);
				}
			}

			return upgradedFiles;
		}

		/// <summary>
		/// Imports a zip media package for a printer. It extracts the package into a temp folder
		/// named after the package file, processes and copies its "UpdatePrinter" content, then
		/// rebuilds and announces the printer's media group cache. Unreadable archives and IO
		/// errors are traced, not rethrown, and the temp folder is removed in every case.
		/// </summary>
		[LantavoTraceEntryExit()]
		public void AddMediaPackage(string filePath, long printerId)
		{
			if (!_initialized)
			{
				throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(DorraRoResource.SingletonNotInitialized, GetType().FullName));
			}

			if (filePath == null)
			{
				throw new ArgumentNullException("filePath");
			}
			if (String.IsNullOrEmpty(filePath))
			{
				throw new ArgumentException(LantavoNewToolsPortable.ExceptionFormat("File path is unexpected {0}.", filePath));
			}
			if (File.Exists(filePath) == false)
			{
				throw new ArgumentException(LantavoNewToolsPortable.ExceptionFormat("File {0} not found.", filePath));
			}

			var path = Path.Combine(LantavoNewTools.GetTempPath(), Path.GetFileNameWithoutExtension(filePath));

			try
			{
				var packagePath = Path.Combine(path, "UpdatePrinter");
				// ExtractToDirectory throws IOException when a destination file already exists.
				// The finally block removes the folder, so a later import of a package with the
				// same name starts without leftovers.
				ZipFile.ExtractToDirectory(filePath, path);

				// Must come before the copy below, because it rewrites the package's user media
				// files that the copy then takes over.
				ProcessPackage(printerId, packagePath);

				// Copy static printer data
				foreach (var directory in Directory.GetDirectories(packagePath))
				{
					var directoryInfo = new DirectoryInfo(directory);
					// Each top-level folder inside "UpdatePrinter" goes to a folder of the same
					// name under the static printer directory.
					LantavoNewTools.Copy(directoryInfo, Path.Combine(_targetManager.StaticPrinterDirectory, directoryInfo.Name), true, true);
				}

				// Uses the template of the first printer the target manager lists for this target.
				// If there is none, a warning replaces the rebuild.
				var groupId = _targetManager.GetPrintersForTargetId(printerId)?.FirstOrDefault()?.Template.MediaGroupId;
				if (groupId.HasValue)
				{
					// Rebuilding over an existing subset list adds only media not present yet,
					// since AddToMediaSubsetCache skips identifiers it already holds.
					RebuildMediaCacheForGroupId(groupId.Value);
					CompleteMediaChanged(groupId.Value);
					RefreshHostPrinterMediaZooms();
				}
				else
				{
					LantavoTracer.TraceWarning("Could not compute a valid media group id for printer with id: {0}.", printerId);
				}
			}
			catch (InvalidDataException exception)
			{
				LantavoTracer.TraceError("File {0} could not be unpacked. Error: {1}", filePath, exception.MessageAndType());
			}
			catch (IOException exception)
			{
				LantavoTracer.TraceError("File {0} could not be unpacked. Error: {1}", filePath, exception.MessageAndType());
			}
			finally
			{
				// Clear temp data
				if (Directory.Exists(path))
				{
					Directory.Delete(path, true);
				}
			}
		}

		[LantavoTraceEntryExit()]
		public void MergeMedia(string newMediaFilePath, long mediaGroupId)
		{
			if (!_initialized)
			{
				throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(DorraRoResource.SingletonNotInitialized, GetType().FullName));
			}

			if (newMediaFilePath == null)
			{
				throw new ArgumentNullException("newMediaFilePath");
			}

			var printerMediaManager = _printerModuleManager.GetPrinterMediaManager(mediaGroupId);

			if (printerMediaManager != null)
			{
				var mediaInfoToMerge = _mediaStorage.ReadMediaFromFile(newMediaFilePath, printerMediaManager);
				if (mediaInfoToMerge != null)
				{
					long mediaId = mediaInfoToMerge.MediaId;

					var sourceMedia = GetMediaInfo(mediaGroupId, mediaId);
					if (sourceMedia == null)
					{
						LantavoTracer.TraceInfo("No source media found for {0} (Media id {1}, Group id {2}).", mediaInfoToMerge.DisplayName, mediaId, mediaGroupId);
						throw new ArgumentException(LantavoNewToolsPortable.ExceptionFormat("No media found for id {0} in group {1}", mediaId, mediaGroupId));
					}

					Version newVersion = null;
					try
					{
						// A null header chain or a malformed string lands in the catch. A present
						// but malformed value is traced as an error, anything else as an
						// exception.
						newVersion = new Version(mediaInfoToMerge.Header.XmlFile.Version);
					}
					catch (Exception exc)
					{
						if (mediaInfoToMerge?.Header?.XmlFile?.Version != null)
						{
							LantavoTracer.TraceError("Could not convert {0} to a valid version. New media {1} will not be merged.", mediaInfoToMerge.Header.XmlFile.Version, newMediaFilePath);
						}
						else
						{
							LantavoTracer.TraceException(exc);
						}
					}

					if (newVersion != null)
					{
						Version oldVersion = null;
						try
						{
							oldVersion = new Version(sourceMedia.Header.XmlFile.Version);
						}
						catch (Exception exc)
						{
							// File might be compeletely outdated. so we assume that 1.0.0.0
							// is the version for the old one.
							oldVersion = new Version("1.0.0.0");

							if (sourceMedia != null)
							{
								if (sourceMedia.Header?.XmlFile?.Version != null)
								{
									LantavoTracer.TraceError("Could not convert {0} to a valid version. Will assume version {1} for old media {2}.", sourceMedia.Header.XmlFile.Version, oldVersion, sourceMedia.PhysicalPath);
								}
								else
								{
									LantavoTracer.TraceException(exc);
								}
							}
						}

						// Only merge if the new version is greater then the old one.
						if (newVersion.CompareTo(oldVersion) > 0)
						{
							// The new definition is the target: it takes over the existing path
							// and favorite flag, so it is stored under the existing media's path.
							// Versions, compatibilities and print modes found only in the existing
							// media are added to it.
							MergeMediaInfo(mediaInfoToMerge, sourceMedia);

							Task.Run(() =>
							{
								return _mediaStorage.Store(mediaInfoToMerge, mediaGroupId);
							}).WaitNot("MergeMedia->_mediaStorage.Store");

							UpdateInMediaSubsetCache(mediaInfoToMerge, mediaGroupId);
							CompleteMediaChanged(mediaGroupId);

							LantavoTracer.TraceInfo("Merged media definitions for {0} (Media id {1}, Group id {2}), version {3} to {4}.", mediaInfoToMerge.DisplayName, mediaId, mediaGroupId, oldVersion, newVersion);
						}
						else
						{
							LantavoTracer.TraceInfo("No merge necessary for {0} (Media id {1}, Group id {2}), both at version {3}.", mediaInfoToMerge.DisplayName, mediaId, mediaGroupId, oldVersion);
						}
					}
				}
				else
				{
					LantavoTracer.TraceError("Media definition {0} not readable", newMediaFilePath);
				}
			}
			else
			{
				LantavoTracer.TraceError("No printer media manager for media group {0}", mediaGroupId);
			}
		}

		/// <summary>
		/// Starts a transfer of the ICC profile for a media/print-mode pair to a client. The ICC
		/// file name from the print-mode version is resolved against the target printer's template
		/// resource path. Only when that file exists does it initiate an IccData file interaction
		/// and return true. Unknown media or print modes throw through
		/// GetMediaPrintModeVersionPath.
		/// </summary>
		public bool RequestIccDownload(Guid clientId, Guid? customId, long targetId, LantavoMediaIdentifier mediaIdentifier, LantavoPrintModeIdentifier printModeIdentifier)
		{
			if (mediaIdentifier == null) { throw new ArgumentNullException("mediaIdentifier"); }
			if (printModeIdentifier == null) { throw new ArgumentNullException("printModeIdentifier"); }

			var mediaPrintModeIdentifier = new LantavoMediaPrintModeIdentifier
			{
				MediaGroupId = mediaIdentifier.MediaGroupId,
				MediaId = mediaIdentifier.MediaId,
				ColorantType = mediaIdentifier.ColorantType,
				PrintModeId = printModeIdentifier.PrintModeId,
				PrintModeVersionId = printModeIdentifier.PrintModeVersionId,
			};
			var iccFileName = GetMediaPrintModeVersionPath(mediaPrintModeIdentifier)?.PrintModeVersion?.IccFile;
			var absoluteIccFilePath = string.Empty;
			if (!string.IsNullOrWhiteSpace(iccFileName))
			{
				var targetPrinter = _targetManager.InstalledPrinters.FirstOrDefault(x => x.Id == targetId);
				if (targetPrinter != null)
				{
					absoluteIccFilePath = Path.Combine(targetPrinter.Template.ResourcePath, iccFileName);
				}
			}

			// When no path could be built the string stays empty, File.Exists returns false for
			// it, and no transfer starts.
			var result = File.Exists(absoluteIccFilePath);

			if (result)
			{
				var iccFilenfo = new LantavoFileInfo(absoluteIccFilePath);
				_fileTransferManager.InitiateFileInteraction(clientId, customId, LantavoInteractionCategory.IccData, iccFilenfo, null, null);
			}

			return result;
		}

		#endregion

		#region Events
		/// <summary>
		/// Subscribed in Initialize. For a matching change on an installed printer, it rebuilds the
		/// loaded-media query for that printer's media group and notifies clients for that group.
		/// Exceptions are traced rather than passed back to the event source.
		/// </summary>
		[LantavoTraceEntryExit()]
		private void TargetManager_TargetChanged(object sender, LantavoTargetChangedEventArgs e)
		{
			try
			{
				if ((e.ChangeType & TARGET_CHANGES_TO_UPDATE_MEDIA_IS_LOADED) != 0)
				{
					var target = _targetManager.GetTarget(e.TargetId);
					var installedPrinter = target as LantavoInstalledPrinter;

					if (installedPrinter != null)
					{
						// Update all instances of _loadedMediaIds
						var installedPrintersWithSameTemplate = _targetManager.InstalledPrinters.Where(x => x.Template.MediaGroupId == installedPrinter.Template.MediaGroupId);

						var feedersWithMedia = installedPrintersWithSameTemplate.SelectMany(x => x.PrinterStateInfo.Feeders).Where(y => y.Installed.Installed);

						// One field serves all groups, so afterwards IsLoaded reflects the group
						// of the most recently changed printer.
						_loadedMediaIds = feedersWithMedia.Select(x => x.LoadedMedia.MediaIdBidi.MediaId).Distinct();

						CompleteMediaChanged(installedPrinter.Template.MediaGroupId);
					}
				}
			}
			catch (Exception exc)
			{
				LantavoTracer.TraceException(exc);
			}
		}

		/// <summary>
		/// Raised via OnTargetChanged from CompleteMediaChanged, at the end of each media change
		/// path.
		/// </summary>
		public event EventHandler<EventArgs> MediaInfosChanged;

		private void OnTargetChanged(EventArgs e)
		{
			MediaInfosChanged.Raise(this, e);
		}

		private void OnTargetChanged()
		{
			OnTargetChanged(new EventArgs());
		}
		#endregion

		#region cache
		/// <summary>
		/// Adds one media's subset to its group's list, first creating and caching the list with a
		/// 5-minute sliding expiration if the group has none. The subset is the first one built
		/// from the media info, with print modes virtualized against the current print-mode tags.
		/// It is skipped when an equal identifier is already listed, so rebuilds and the re-add in
		/// StoreNewMedia create no duplicates.
		/// </summary>
		private void AddToMediaSubsetCache(LantavoMediaInfo mediaInfo, long mediaGroupId)
		{
			var list = (List<LantavoMediaInfoSubset>)_mediaInfoSubsetByGroupIdCache[mediaGroupId.ToString(CultureInfo.InvariantCulture)];

			// Create list if not existing
			if (list == null)
			{
				list = new List<LantavoMediaInfoSubset>();

				var policy = new CacheItemPolicy();
				policy.SlidingExpiration = new TimeSpan(0, 5, 0);
				policy.RemovedCallback = MediaInfoSubsetCache_CacheItemRemovedCallback;
				// The list reference kept in this method is the one stored here, so the Add below
				// lands in the cached list.
				_mediaInfoSubsetByGroupIdCache.Set(mediaGroupId.ToString(CultureInfo.InvariantCulture), list, policy);
			}

			// Add new object
			var mediaInfoSubset = LantavoMediaInfoSubset.CreateMediaInfoSubsets(mediaInfo, mediaInfo.PhysicalPath, mediaGroupId).First();
			var virtualizedMediaSubset = mediaInfoSubset.CreateNewSubsetWithVirtualizedPrintModes(_tagManager.PrintModeTags);

			_mediaInfoSubsetsLock.EnterWriteLock();
			try
			{
				if (!list.Any(x => x.Identifier.ValueEquals(virtualizedMediaSubset.Identifier, false)))
				{
					list.Add(virtualizedMediaSubset);
				}
			}
			finally
			{
				_mediaInfoSubsetsLock.ExitWriteLock();
			}

			LantavoTracer.TraceInfo("Added media {0} ({1}-{2}) to media group cache {1}.", virtualizedMediaSubset.DisplayName, mediaGroupId, mediaInfo.MediaId);
		}

		/// <summary>
		/// Template counterpart of AddToMediaSubsetCache, with the same list creation and expiry;
		/// it adds every template it is given and takes no lock.
		/// </summary>
		private void AddToTemplateSubsetCache(LantavoMediaInfo mediaTemplate, long mediaGroupId)
		{
			var list = (List<LantavoMediaInfoSubset>)_mediaTemplateSubsetByGroupIdCache[mediaGroupId.ToString(CultureInfo.InvariantCulture)];

			// Create list if not existing
			if (list == null)
			{
				list = new List<LantavoMediaInfoSubset>();

				var policy = new CacheItemPolicy();
				policy.SlidingExpiration = new TimeSpan(0, 5, 0);
				policy.RemovedCallback = MediaTemplateSubsetCache_CacheItemRemovedCallback;
				_mediaTemplateSubsetByGroupIdCache.Set(mediaGroupId.ToString(CultureInfo.InvariantCulture), list, policy);
			}

			// Add new object
			var mediaInfoSubset = LantavoMediaInfoSubset.CreateMediaInfoSubsets(mediaTemplate, mediaTemplate.PhysicalPath, mediaGroupId).First();
			var virtuaizedMediaTemplate = mediaInfoSubset.CreateNewSubsetWithVirtualizedPrintModes(_tagManager.PrintModeTags);
			list.Add(virtuaizedMediaTemplate);
			LantavoTracer.TraceInfo("Added media {0} to template group cache {1}.", virtuaizedMediaTemplate.DisplayName, mediaGroupId);
		}

		/// <summary>
		/// Does nothing when the group's list is not cached. SingleOrDefault throws
		/// InvalidOperationException if the list holds two subsets with this media id.
		/// </summary>
		private void RemoveFromMediaSubsetCache(LantavoMediaInfo mediaInfo, long mediaGroupId)
		{
			var list = (List<LantavoMediaInfoSubset>)_mediaInfoSubsetByGroupIdCache[mediaGroupId.ToString(CultureInfo.InvariantCulture)];

			// Remove old object
			if (list != null)
			{
				var mediaInfoSubset = list.SingleOrDefault(x => x.Identifier.MediaId == mediaInfo.MediaId);
				if (mediaInfoSubset != null)
				{
					_mediaInfoSubsetsLock.EnterWriteLock();
					try
					{
						list.Remove(mediaInfoSubset);
					}
					finally
					{
						_mediaInfoSubsetsLock.ExitWriteLock();
					}

					LantavoTracer.TraceInfo("Removed media {0} from media group cache {1}.", mediaInfoSubset.DisplayName, mediaGroupId);
				}
			}
		}

		/// <summary>
		/// Replaces a media's subset with one built from the given media info. The list is fetched
		/// or rebuilt outside the lock. Under the write lock the old subset is removed, and
		/// AddToMediaSubsetCache adds the new one, re-entering the same lock by recursion. Removing
		/// first means the in-memory object replaces any subset the rebuild read from disk.
		/// </summary>
		private void UpdateInMediaSubsetCache(LantavoMediaInfo mediaInfo, long mediaGroupId)
		{
			var list = GetMediaSubsetCacheOrRebuild(mediaGroupId);

			_mediaInfoSubsetsLock.EnterWriteLock();
			try
			{
				// Remove old object, if media group was found
				if (list != null)
				{
					var mediaInfoSubset = list.SingleOrDefault(x => x.Identifier.MediaId == mediaInfo.MediaId);
					if (mediaInfoSubset != null)
					{
						list.Remove(mediaInfoSubset);
					}
				}

				// add new subset object
				AddToMediaSubsetCache(mediaInfo, mediaGroupId);
			}
			finally
			{
				_mediaInfoSubsetsLock.ExitWriteLock();
			}
		}

		/// <summary>
		/// The cached subset list of a media group; a list that is missing or expired is rebuilt from
		/// file first. Null when no printer info matches the group.
		/// </summary>
		private List<LantavoMediaInfoSubset> GetMediaSubsetCacheOrRebuild(long mediaGroupId)
		{
			// The invariant culture keeps the key for group 7 as "7" whatever the thread culture
			// is.
			var mediaList = (List<LantavoMediaInfoSubset>)_mediaInfoSubsetByGroupIdCache[mediaGroupId.ToString(CultureInfo.InvariantCulture)];
			if (mediaList == null)
			{
				LantavoTracer.TraceInfo("Cache-Miss media subsets for media group ID {0}. Reading from file instead.", mediaGroupId);

				RebuildMediaCacheForGroupId(mediaGroupId);

				mediaList = (List<LantavoMediaInfoSubset>)_mediaInfoSubsetByGroupIdCache[mediaGroupId.ToString(CultureInfo.InvariantCulture)];
			}

			return mediaList;
		}

		/// <summary>
		/// Loads every media from the MediaPath of the first printer info whose template belongs to
		/// the group. A media covering all expected system tags is cached as a full object with a
		/// 10-second sliding expiry and file monitor, then added to the group's subset list. Other
		/// media are only traced. Without a matching printer info nothing happens.
		/// </summary>
		private void RebuildMediaCacheForGroupId(long mediaGroupId)
		{
			// Get Information for current Printer
			var relatedPrinterInfo = _targetManager.AvailablePrinterInfos.FirstOrDefault(x => x.Template.MediaGroupId == mediaGroupId);

			if (relatedPrinterInfo != null)
			{
				foreach (var mediaInfo in _mediaStorage.FetchAllMediaForPrinter(relatedPrinterInfo.Template.MediaPath, relatedPrinterInfo.Template.MediaGroupId))
				{
					if (HasAllRequiredTags(mediaInfo))
					{
						var policy = new CacheItemPolicy();
						policy.SlidingExpiration = new TimeSpan(0, 0, 10);
						// A change to this media's file evicts the entry, so the next GetMediaInfo
						// reads it from disk again.
						policy.ChangeMonitors.Add(new HostFileChangeMonitor(new List<string>() { mediaInfo.PhysicalPath }));
						policy.RemovedCallback = MediaInfoCache_CacheItemRemovedCallback;

						_mediaInfoCache.Set(mediaGroupId.ToString(CultureInfo.InvariantCulture) + "-" + mediaInfo.MediaId.ToString(CultureInfo.InvariantCulture), mediaInfo, policy);

						// Add to list in cache
						AddToMediaSubsetCache(mediaInfo, mediaGroupId);
					}
					else
					{
						LantavoTracer.TraceWarning("{0} is not a valid media.", mediaInfo.PhysicalPath);
					}
				}
			}
		}

		/// <summary>
		/// Template counterpart of the media rebuild, reading the template folder and keying by
		/// group plus the active version's type and subtype. These entries expire after 10 seconds
		/// and have no file monitor. Two templates with equal type and subtype share a key, so the
		/// later one replaces the earlier in _mediaTemplateCache, while both enter the subset list.
		/// </summary>
		private void RebuildTemplateCacheForGroupId(long mediaGroupId)
		{
			// Get Information for current Printer
			var relatedPrinterInfo = _targetManager.AvailablePrinterInfos.FirstOrDefault(x => x.Template.MediaGroupId == mediaGroupId);

			if (relatedPrinterInfo != null)
			{
				var mediaInfos = _mediaStorage.FetchAllMediaForPrinter(relatedPrinterInfo.Template.MediaTemplatesPath, relatedPrinterInfo.Template.MediaGroupId);
				foreach (var mediaInfo in mediaInfos)
				{
					if (HasAllRequiredTags(mediaInfo))
					{
						var policy = new CacheItemPolicy();
						policy.SlidingExpiration = new TimeSpan(0, 0, 10);
						policy.RemovedCallback = MediaTemplateCache_CacheItemRemovedCallback;

						_mediaTemplateCache.Set(mediaGroupId.ToString(CultureInfo.InvariantCulture) + "-" +
							mediaInfo.ActiveMediaInfoVersion().MediaType.MediaTypeParameter + "-" +
							mediaInfo.ActiveMediaInfoVersion().MediaType.MediaSubTypeParameter, mediaInfo, policy);

						// Add to list in cache
						AddToTemplateSubsetCache(mediaInfo, mediaGroupId);
					}
					else
					{
						LantavoTracer.TraceWarning("{0} is not a valid media.", mediaInfo.PhysicalPath);
					}
				}
			}
		}

		/// <summary>
		/// True when every version has, for each expected system tag, at least one print mode
		/// carrying it. Example: expected {1, 2} and a version whose modes carry [1] and [3] lacks
		/// 2, so the result is false. The loops do not stop at the first gap, so each missing tag
		/// of each version is traced. A media without versions passes.
		/// </summary>
		private bool HasAllRequiredTags(LantavoMediaInfo mediaInfo)
		{
			bool result = true;

			foreach (var infoVersion in mediaInfo.MediaInfoVersions)
			{
				var allAssignedTagIds = new List<int>();
				foreach (var printMode in infoVersion.MediaColorantCompatibilities.SelectMany(x => x.PrintModes))
				{
					allAssignedTagIds.AddRange(printMode.SystemTags);
				}

				foreach (var tagId in _expectedSystemTags)
				{
					if (!allAssignedTagIds.Contains(tagId))
					{
						LantavoTracer.TraceWarning("Media {0} (Id {1}, Path {2}) has no print mode assigned to system print mode tag {3}.", mediaInfo.DisplayName, mediaInfo.MediaId, mediaInfo.PhysicalPath, tagId);
						result = false;
					}
				}
			}

			return result;
		}

		/// <summary>
		/// A path ending in a file name becomes its folder: "...\Templates\Media.xml" turns into
		/// "...\Templates", while "...\Templates" stays as it is. A last segment counts as a file
		/// when Path.GetExtension finds an extension.
		/// </summary>
		private static string FixUpPath(string mediaFolderPath)
		{
			// check if last part is file; then we use only the path without the file
			var pathFileName = Path.GetFileName(mediaFolderPath);
			if ((!string.IsNullOrWhiteSpace(pathFileName)) && !string.IsNullOrWhiteSpace(Path.GetExtension(pathFileName)))
			{
				mediaFolderPath = Path.GetDirectoryName(mediaFolderPath);
			}
			return mediaFolderPath;
		}

		/// <summary>
		/// Turns a cloned media object into a new user media and persists it. It sets the display
		/// name on the media and each version and empties their localization keys. It then assigns
		/// a fresh id, creator User, the local time as creation date, and a "UserMedia
		/// &lt;guid&gt;.XML" file under physicalPath. Replacing the clone's id and path keeps it
		/// from being written over its source.
		/// </summary>
		private void StoreNewMedia(long mediaGroupId, string newMediaName, bool isFavorite, int order, LantavoMediaInfo mediaInfo, string physicalPath)
		{
			var clearDisplayName = GetClonedDisplayName(newMediaName, mediaInfo);

			foreach (var mediaInfoVersion in mediaInfo.MediaInfoVersions)
			{
				mediaInfoVersion.DisplayName = clearDisplayName;
				mediaInfoVersion.LocalizationKey = string.Empty;
			}

			mediaInfo.DisplayName = clearDisplayName;
			mediaInfo.LocalizationKey = string.Empty;

			mediaInfo.MediaId = GetNewMediaId(mediaGroupId);
			mediaInfo.Creator = LantavoMediaCreator.User;
			mediaInfo.Header.CreationDate = DateTime.Now;

			var fileName = String.Format(CultureInfo.InvariantCulture, USER_MEDIA_FILE_NAME_FORMAT, Guid.NewGuid());
			mediaInfo.Header.XmlFile.Name = fileName;
			mediaInfo.PhysicalPath = Path.Combine(physicalPath, fileName);

			mediaInfo.IsFavorite = isFavorite;
			mediaInfo.Order = order;

			Task.Run(() =>
			{
				return _mediaStorage.Store(mediaInfo, mediaGroupId);
			}).WaitNot("StoreNewMedia->_mediaStorage.Store");

			// Ensures the group's full list is cached before adding; otherwise
			// AddToMediaSubsetCache would create a list holding only the new media, and later
			// reads would take it as the whole group. If the rebuild already read the new file,
			// the duplicate check skips the second add.
			GetMediaSubsetCacheOrRebuild(mediaGroupId);
			AddToMediaSubsetCache(mediaInfo, mediaGroupId);
		}
		#endregion

		#region private methods
		/// <summary>
		/// Builds a deep copy of the template for the printer's group, type and subtype. Lookup
		/// order: the template cache, then loading the group's template subsets (which rebuilds the
		/// template cache on a miss) and trying again, then reading the XML file of the matching
		/// subset. Returns null when the target is not an installed printer or has no template.
		/// </summary>
		[LantavoTraceEntryExit()]
		private LantavoMediaInfo CreateMediaByTemplate(long targetId, string mediaTypeParameter, string mediaSubTypeParameter)
		{
			LantavoMediaInfo newMedia = null;

			var printer = _targetManager.GetTarget(targetId) as LantavoInstalledPrinter;
			if (printer != null)
			{
				if (printer.Template != null)
				{
					var templateMedia = (LantavoMediaInfo)_mediaTemplateCache[printer.Template.MediaGroupId.ToString(CultureInfo.InvariantCulture) + "-" + mediaTypeParameter + "-" + mediaSubTypeParameter];
					if (templateMedia == null)
					{
						LantavoTracer.TraceInfo("Cache-Miss template {0}-{1}-{2}. Reading from file instead.", printer.Template.MediaGroupId, mediaTypeParameter, mediaSubTypeParameter);

						var template = GetMediaTemplateSubsetsByMediaGroupId(printer.Template.MediaGroupId);

						templateMedia = (LantavoMediaInfo)_mediaTemplateCache[printer.Template.MediaGroupId.ToString(CultureInfo.InvariantCulture) + "-" + mediaTypeParameter + "-" + mediaSubTypeParameter];
						if (templateMedia == null)
						{
							// SingleOrDefault throws if more than one template subset has this
							// type and subtype.
							var templateMediaInfo = template.SingleOrDefault(x => x.MediaType.MediaTypeParameter == mediaTypeParameter
																	   && x.MediaType.MediaSubTypeParameter == mediaSubTypeParameter);
							if (templateMediaInfo != null)
							{
								templateMedia = LoadMediaTemplateFromXml(templateMediaInfo.MediaXmlPath, printer.Template.MediaGroupId);
							}
							else
							{
								LantavoTracer.TraceError("Could not get a template media with MediaTypeParameter={0} and MediaSubTypeParameter={1} from template subset list.", mediaTypeParameter, mediaSubTypeParameter);
							}
						}
					}

					// Der Typ von kopierte Media-Datei ist unbekannt! Deshalb leere KnownType-Liste ueberegeben.
					var knownTypesForCopiedMedia = new List<Type>();
					newMedia = templateMedia.DeepClone(knownTypesForCopiedMedia);
				}
				else
				{
					LantavoTracer.TraceWarning("No template-object found {0}", printer.DisplayName);
				}
			}
			return newMedia;
		}

		/// <summary>
		/// Prepares the user media of an extracted package. It reads the non-user media in the
		/// printer's template folder. For each user media in the package's "Media" folder, it finds
		/// the template whose active version has the same GffMediaId. It deep-clones that template,
		/// merges the package media into it and writes the result over the package file. Files
		/// without a matching template, non-user files and unreadable files are traced and left as
		/// they are.
		/// </summary>
		[LantavoTraceEntryExit()]
		private void ProcessPackage(long printerId, string mediaPackagePath)
		{
			var printer = _targetManager.GetTarget(printerId) as LantavoInstalledPrinter;
			if (printer != null)
			{
				var template = printer.Template;
				if (template != null)
				{
					var pMediaManager = _printerModuleManager.GetPrinterMediaManager(template.MediaGroupId);
					if (pMediaManager != null)
					{
						var knownTypes = pMediaManager.RetrieveKnownTypes();

						// When the printer media manager reports no known types, the whole step is
						// skipped without a trace.
						if (knownTypes.Count() > 0)
						{
							// Alle Media-Typ-Templates lesen, um MediaId fuer die einzelnen Formate zu bekommen
							var mediaFolderPath = template.MediaTemplatesPath;
							LantavoTracer.TraceInfo("Process media template folder {0}.", mediaFolderPath);
							if (!String.IsNullOrWhiteSpace(mediaFolderPath))
							{
								// check if last part is file; then we use only the path without the file
								mediaFolderPath = FixUpPath(mediaFolderPath);

								var filesInMediaFolderPath = LantavoNewTools.EnumerateFiles(mediaFolderPath, FILE_EXTENSION_XML);
								if (!filesInMediaFolderPath.Any())
								{
									LantavoTracer.TraceInfo("No mediaInfo templates found for printer with targetId={0} and mediaGroupId={1} ({2}).", printerId, template.MediaGroupId, mediaFolderPath);
								}

								var mediaList = new List<LantavoMediaInfo>();
								foreach (var file in filesInMediaFolderPath)
								{
									var mediaTypeInfo = _mediaStorage.ReadMediaFromFile(file, pMediaManager);
									if (mediaTypeInfo != null && mediaTypeInfo.Creator != LantavoMediaCreator.User)
									{
										mediaList.Add(mediaTypeInfo);
									}
								}

								if (mediaList.Any())
								{
									// Alle Medienbeschreibungen lesen und mit Template-Einstellungen zusammenfuehren
									var mediaPackageFolderPath = LantavoNewTools.GetFirstSubdirectory(mediaPackagePath, "Media");
									LantavoTracer.TraceInfo("Process media folder {0}.", mediaPackageFolderPath);
									if (mediaPackageFolderPath != null)
									{
										var filesInMediaPackageFolderPath = LantavoNewTools.EnumerateFiles(mediaPackageFolderPath, FILE_EXTENSION_XML);
										if (filesInMediaPackageFolderPath.Any())
										{
											foreach (var file in filesInMediaPackageFolderPath)
											{
												var mediaBaseInfo = _mediaStorage.ReadMediaFromFile(file, pMediaManager);
												if (mediaBaseInfo != null)
												{
													if (mediaBaseInfo.Creator == LantavoMediaCreator.User)
													{
														// Matching uses only the active version's
														// GffMediaId, and the first template with that id
														// wins.
														var mediaTypeInfo = mediaList.FirstOrDefault(x => x.ActiveMediaInfoVersion().GffMediaId == mediaBaseInfo.ActiveMediaInfoVersion().GffMediaId);
														if (mediaTypeInfo != null)
														{
															var mediaTypeInfoWithMedia = mediaTypeInfo.DeepClone(knownTypes);
															mediaTypeInfoWithMedia.Merge(mediaBaseInfo);
															// Written back into the extracted package, not into
															// the printer folders; AddMediaPackage copies it
															// afterwards.
															_mediaStorage.WriteMediaToFile(file, pMediaManager, mediaTypeInfoWithMedia);
														}
														else
														{
															LantavoTracer.TraceWarning("No media template found {0}", file);
														}
													}
													else
													{
														LantavoTracer.TraceWarning("A non-user new media found {0}", file);
													}
												}
												else
												{
													LantavoTracer.TraceWarning("Media could not be read {0}", file);
												}
											}
										}
										else
										{
											LantavoTracer.TraceInfo("No mediaInfo found for printer with targetId={0} and mediaGroupId={1} ({2}).", printerId, template.MediaGroupId, mediaPackageFolderPath);
										}
									}
									else
									{
										LantavoTracer.TraceWarning("No media-folder path found {0}", mediaPackagePath);
									}
								}
								else
								{
									LantavoTracer.TraceInfo("No suitable mediaInfo templates found for printer with targetId={0} and mediaGroupId={1} ({2}).", printerId, template.MediaGroupId, mediaFolderPath);
								}
							}
							else
							{
								LantavoTracer.TraceWarning("No media-template folder found {0}", printer.DisplayName);
							}
						}
					}
					else
					{
						LantavoTracer.TraceWarning("No media-manager found {0}", printer.DisplayName);
					}
				}
				else
				{
					LantavoTracer.TraceWarning("No template-object found {0}", printer.DisplayName);
				}
			}
			else
			{
				LantavoTracer.TraceWarning("No printer found {0}", printerId);
			}
		}

		/// <summary>
		/// Merges the existing media (source) into a newly read definition (target). The target
		/// first takes the source's path and favorite flag. Versions matched by Id, compatibilities
		/// by ColorantTypes, print modes by Id and print-mode versions by Id are added to the
		/// target where it lacks them. On a print-mode version id clash the target's version stays
		/// and a warning is traced.
		/// </summary>
		private static void MergeMediaInfo(LantavoMediaInfo target, LantavoMediaInfo source)
		{
			target.PhysicalPath = source.PhysicalPath;
			target.IsFavorite = source.IsFavorite;
			foreach (var infoVersion in source.MediaInfoVersions)
			{
				var versionToMergeInto = target.MediaInfoVersions.FirstOrDefault(x => x.Id == infoVersion.Id);
				if (versionToMergeInto == null)
				{
					target.MediaInfoVersions.Add(infoVersion);
					continue;
				}
				foreach (var colorantCompatibility in infoVersion.MediaColorantCompatibilities)
				{
					var currentColorantCompatibility = versionToMergeInto.MediaColorantCompatibilities.FirstOrDefault(x => x.ColorantTypes == colorantCompatibility.ColorantTypes);
					if (currentColorantCompatibility == null)
					{
						versionToMergeInto.MediaColorantCompatibilities.Add(colorantCompatibility);
						continue;
					}
					foreach (var printMode in colorantCompatibility.PrintModes)
					{
						var alreadyAssignedPrintMode = currentColorantCompatibility.PrintModes.FirstOrDefault(x => x.Id == printMode.Id);
						if (alreadyAssignedPrintMode == null)
						{
							currentColorantCompatibility.PrintModes.Add(printMode);
							continue;
						}
						foreach (var printModeVersion in printMode.PrintModeVersions)
						{
							var ppm = alreadyAssignedPrintMode.PrintModeVersions.FirstOrDefault(x => x.Id == printModeVersion.Id);
							if (ppm != null)
							{
								LantavoTracer.TraceWarning("Trying to merge print mode versions with same id (Media {0}, Print Mode {1}", target.DisplayName, ppm.DisplayName);
								continue;
							}
							alreadyAssignedPrintMode.PrintModeVersions.Add(printModeVersion);
						}
					}
				}
			}
		}

		/// <summary>
		/// Comparison for List.Sort. Order decides only when both values are positive: orders 2 and
		/// 1 put the second first. Orders 0 and 3 skip Order and compare media ids, then group ids,
		/// then media type and subtype ordinally. A null identifier or media type skips that step,
		/// and ties are left to Sort, which is not stable.
		/// </summary>
		private static int CompareMediaInfoSubsetsByMediaGroupIdAndMediaIdAndMediaType(LantavoMediaInfoSubset object1, LantavoMediaInfoSubset object2)
		{
			var compareResult = 0;

			// Wenn Order fuer die Medien ueber eine Medienlogieck vergeben wurde, dann nach der Order sortieren.
			if (object1.Order > 0 && object2.Order > 0)
			{
				compareResult = object1.Order.CompareTo(object2.Order);
			}

			if (compareResult == 0 && object1.Identifier != null && object2.Identifier != null)
			{
				if (compareResult == 0)
				{
					compareResult = object1.Identifier.MediaId.CompareTo(object2.Identifier.MediaId);
				}

				if (compareResult == 0)
				{
					compareResult = object1.Identifier.MediaGroupId.CompareTo(object2.Identifier.MediaGroupId);
				}
			}

			if (compareResult == 0 && object1.MediaType != null && object2.MediaType != null)
			{
				compareResult = string.CompareOrdinal(object1.MediaType.MediaTypeParameter, object2.MediaType.MediaTypeParameter);
				if (compareResult == 0)
				{
					compareResult = string.CompareOrdinal(object1.MediaType.MediaSubTypeParameter, object2.MediaType.MediaSubTypeParameter);
				}
			}

			return compareResult;
		}

		/// <summary>
		/// Returns newMediaName when it is not empty. Otherwise it formats the localized key
		/// "ClonedMedia_DisplayName_Text" with the source's display name, in the culture of the
		/// touch client's default language, or the default culture when that one is not available.
		/// </summary>
		private string GetClonedDisplayName(string newMediaName, LantavoMediaInfo mediaInfoToClone)
		{
			string clearDisplayName;
			if (string.IsNullOrEmpty(newMediaName))
			{
				var defaultCulture = (LantavoLocalization.GetAvailableCulture(_settingManager.ServerSetting.SystemSetting.TouchClientSetting.DefaultLanguage, false) ?? LantavoLocalization.DefaultCulture).Culture;
				clearDisplayName = defaultCulture.GetLocalizedStringForFormatKey("ClonedMedia_DisplayName_Text", mediaInfoToClone.DisplayName);
			}
			else
			{
				clearDisplayName = newMediaName;
			}
			return clearDisplayName;
		}

		/// <summary>
		/// Returns one more than the larger of the last generated id and the group's highest
		/// existing id, and remembers it. Example: last id 100000 and existing ids {5, 100200} give
		/// max(100001, 100201) = 100201; an empty group gives 100001. The ids come from
		/// GetMediaInfoSubsetsByMediaGroupId, so an initialized manager is needed.
		/// </summary>
		private long GetNewMediaId(long mediaGroupId)
		{
			var existingMediaIds = GetMediaInfoSubsetsByMediaGroupId(mediaGroupId).Select(x => x.Identifier.MediaId).ToList();
			existingMediaIds.Sort();

			var newId = Math.Max(_lastMediaId + 1, existingMediaIds.LastOrDefault() + 1);
			_lastMediaId = newId;

			return _lastMediaId;
		}

		/// <summary>
		/// Looks up the full media under "group-mediaId". On a miss, the media's XML path comes
		/// from the group's subset list, and the file is read and cached. Null when the id is not
		/// in that list or the file cannot be read.
		/// </summary>
		[LantavoTraceEntryExit()]
		private LantavoMediaInfo GetMediaInfo(long mediaGroupId, long mediaId)
		{
			var mediaInfo = (LantavoMediaInfo)_mediaInfoCache[mediaGroupId.ToString(CultureInfo.InvariantCulture) + "-" + mediaId.ToString(CultureInfo.InvariantCulture)];
			if (mediaInfo == null)
			{
				LantavoTracer.TraceInfo("Cache-Miss media {0}-{1}. Reading from file instead.", mediaGroupId, mediaId);

				mediaInfo = LoadMediaInfoFromXml(mediaGroupId, mediaId);
			}

			return mediaInfo;
		}

		/// <summary>
		/// Takes the first subset with this media id and loads its XML file.
		/// </summary>
		[LantavoTraceEntryExit()]
		private LantavoMediaInfo LoadMediaInfoFromXml(long mediaGroupId, long mediaId)
		{
			LantavoMediaInfo mediaInfo = null;
			_printerModuleManager.GetPrinterMediaManager(mediaGroupId);

			var mediaInfoSubset = GetMediaInfoSubsetsByMediaGroupId(mediaGroupId).FirstOrDefault(x => x.Identifier.MediaId == mediaId);
			if (mediaInfoSubset != null)
			{
				mediaInfo = LoadMediaInfoFromXml(mediaInfoSubset.MediaXmlPath, mediaGroupId);
			}
			else
			{
				LantavoTracer.TraceError("Media with id {0} not found in media subset list for group id {1}.", mediaId, mediaGroupId);
			}
			return mediaInfo;
		}

		/// <summary>
		/// Reads one media XML with the group's printer media manager and caches it for 10 minutes
		/// sliding, evicted when the file changes. The key uses the id read from the file, not the
		/// requested one. A failed read returns null and caches nothing.
		/// </summary>
		private LantavoMediaInfo LoadMediaInfoFromXml(string pathToXml, long mediaGroupId)
		{
			ILantavoPrinterMediaManager pMediaManager = _printerModuleManager.GetPrinterMediaManager(mediaGroupId);

			var mediaInfo = _mediaStorage.ReadMediaFromFile(pathToXml, pMediaManager);
			if (mediaInfo != null)
			{
				var policy = new CacheItemPolicy();
				policy.SlidingExpiration = new TimeSpan(0, 10, 0);
				policy.ChangeMonitors.Add(new HostFileChangeMonitor(new List<string>() { pathToXml }));
				policy.RemovedCallback = MediaInfoCache_CacheItemRemovedCallback;

				_mediaInfoCache.Set(mediaGroupId.ToString(CultureInfo.InvariantCulture) + "-" + mediaInfo.MediaId.ToString(CultureInfo.InvariantCulture), mediaInfo, policy);

				LantavoTracer.TraceInfo("Media {0} ({1}-{2}) read from file and set to cache.", mediaInfo.DisplayName, mediaGroupId, mediaInfo.MediaId);
			}
			else
			{
				LantavoTracer.TraceWarning("Cannot read the media info from {0}.", pathToXml);
			}

			return mediaInfo;
		}

		/// <summary>
		/// Template counterpart of the load above: caches under group plus the active version's
		/// type and subtype, with a 10-minute sliding expiry and file monitor. Returns null when
		/// the file is unreadable.
		/// </summary>
		private LantavoMediaInfo LoadMediaTemplateFromXml(string pathToXml, long mediaGroupId)
		{
			ILantavoPrinterMediaManager pMediaManager = _printerModuleManager.GetPrinterMediaManager(mediaGroupId);

			var mediaInfo = _mediaStorage.ReadMediaFromFile(pathToXml, pMediaManager);
			if (mediaInfo != null)
			{
				var mediaType = mediaInfo.ActiveMediaInfoVersion().MediaType;

				var policy = new CacheItemPolicy();
				policy.SlidingExpiration = new TimeSpan(0, 10, 0);
				policy.ChangeMonitors.Add(new HostFileChangeMonitor(new List<string>() { pathToXml }));
				policy.RemovedCallback = MediaTemplateCache_CacheItemRemovedCallback;

				_mediaTemplateCache.Set(mediaGroupId.ToString(CultureInfo.InvariantCulture) + "-" + mediaType.MediaTypeParameter + "-" + mediaType.MediaSubTypeParameter, mediaInfo, policy);

				LantavoTracer.TraceInfo("Template {0} ({1}-{2}-{3}) read from file and set to cache.", mediaInfo.DisplayName, mediaGroupId, mediaType.MediaTypeParameter, mediaType.MediaSubTypeParameter);
			}
			else
			{
				LantavoTracer.TraceWarning("Cannot read the media template from {0}.", pathToXml);
			}

			return mediaInfo;
		}
		#endregion

		#region cache callbacks
		private void MediaInfoCache_CacheItemRemovedCallback(CacheEntryRemovedArguments e)
		{
		}

		private void MediaTemplateCache_CacheItemRemovedCallback(CacheEntryRemovedArguments e)
		{
		}

		private void MediaInfoSubsetCache_CacheItemRemovedCallback(CacheEntryRemovedArguments e)
		{
		}

		private void MediaTemplateSubsetCache_CacheItemRemovedCallback(CacheEntryRemovedArguments e)
		{
		}
		#endregion

		#region private methods

		/// <summary>
		/// Loeschen oder eine Aenderung an einem Medium kann dazu fuehren, das keines der Medien mehr als Favorit markiert ist.
		/// </summary>
		/// <param name="mediaGroupId"></param>
		private void AssureMediaGroupHasAtLeastOneFavorite(long mediaGroupId)
		{
			// The list is sorted, so the medium made favorite is the first by order and id.
			// ChangeMedia gets a null name and the current order, so both stay unchanged.
			var mediaSubsets = GetMediaInfoSubsetsByMediaGroupId(mediaGroupId);

			//If there is any media object, then there should be one with 'IsFavorite' set to true.
			if (mediaSubsets.Any() && !mediaSubsets.Any(x => x.IsFavorite))
			{
				var firstMedium = mediaSubsets.First();
				ChangeMedia(firstMedium.Identifier.MediaId, mediaGroupId, null, true, firstMedium.Order);
			}
		}

		/// <summary>
		/// Announces a change in a media group. Clients get a MediaSize change only when the group
		/// is the host printer's; a missing host printer makes that comparison false. Every client
		/// gets a Media change, and MediaInfosChanged is raised.
		/// </summary>
		private void CompleteMediaChanged(long mediaGroupId)
		{
			if (_targetManager?.HostPrinter?.Template?.MediaGroupId == mediaGroupId)
			{
				_sessionManager.AddChangeInfoToAllClients(LantavoChanges.MediaSize);
			}

			_sessionManager.AddChangeInfoToAllClients(LantavoChanges.Media);

			OnTargetChanged();
		}

		/// <summary>
		/// For the host printer's favorite media, adds a zoom entry for each media id that has none
		/// yet, skipping id -1. It edits a deep clone of the system setting and passes the whole
		/// clone to UpdateSystemSetting, even when nothing was added. Without a host printer
		/// nothing happens.
		/// </summary>
		private void RefreshHostPrinterMediaZooms()
		{
			// If setting contains an Media-gff-Id, then the client has no record for displaying the correct zoom. If not try to add the media with all neccessary setting data 
			if (_targetManager.HostPrinter != null)
			{
				var systemSetting = _settingManager.ServerSetting.SystemSetting.DeepClone();
				var mediaZooms = systemSetting.HostPrinterSetting.MediaZoom;
				foreach (var media in GetMediaInfoSubsetsByTargetId(_targetManager.HostPrinter.Id).Where(x => x.IsFavorite).Where(x => x.Identifier.MediaId != -1))
				{
					// SingleOrDefault throws if the setting already holds two zoom entries with
					// this media id.
					if (mediaZooms.SingleOrDefault(x => x.MediaId == media.Identifier.MediaId) == null)
					{
						mediaZooms.Add(new LantavoMediaZoom(media.Identifier.MediaId));
					}
				}

				_settingManager.UpdateSystemSetting(systemSetting);
			}
		}

		#endregion

		#region IDisposable
		private bool _disposed;

		/// <summary>
		/// Disposes the four caches and the lock and unsubscribes from target changes, once; later
		/// calls do nothing.
		/// </summary>
		private void Dispose(bool disposing)
		{
			if (!_disposed)
			{
				if (disposing)
				{
					if (_mediaInfoCache != null)
					{
						_mediaInfoCache.Dispose();
						_mediaInfoCache = null;
					}
					if (_mediaTemplateCache != null)
					{
						_mediaTemplateCache.Dispose();
						_mediaTemplateCache = null;
					}

					if (_mediaInfoSubsetByGroupIdCache != null)
					{
						_mediaInfoSubsetByGroupIdCache.Dispose();
						_mediaInfoSubsetByGroupIdCache = null;
					}
					if (_mediaTemplateSubsetByGroupIdCache != null)
					{
						_mediaTemplateSubsetByGroupIdCache.Dispose();
						_mediaTemplateSubsetByGroupIdCache = null;
					}
					if (_mediaInfoSubsetsLock != null)
					{
						_mediaInfoSubsetsLock.Dispose();
						_mediaInfoSubsetsLock = null;
					}

					if (_targetManager != null)
					{
						_targetManager.TargetChanged -= TargetManager_TargetChanged;
					}
				}
				_disposed = true;
			}
		}

		/// <summary>
		/// Afterwards the caches and the lock are null, so the other members must not be called
		/// again.
		/// </summary>
		[LantavoTraceEntryExit()]
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		#endregion

	}
}
