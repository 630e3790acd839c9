/*
 * Keeps the client's view of installed printers and print services in step with a remote service,
 * and answers size, border and placement questions about those printers. The constructor registers
 * this instance as the target and media-size provider. It maps two change kinds to execution
 * helpers whose workers fetch data through the communication context and merge it into observable
 * collections inside LantavoDispatcherHelper.RunNormalPriorityAsync. After each target refresh the
 * host printer is recomputed, and the roll-size list exposed through RollSizesWrapper is rebuilt.
 * All lookups by target Id search Targets, so they see only what the last refresh or AddTarget put
 * there.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Collections.Specialized;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using De.DorraRo;
using De.DorraRo.Model;
using De.Lantavo.Printer;

namespace De.Lantavo.Client.Common.Controllers
{
    /// <summary>
    /// Controller class for installed printers.
    /// </summary>
    public class LantavoTargetController : LantavoController, ILantavoTargetController, ILantavoTargetProvider, ILantavoMediaSizeProvider
    {
        #region Public Properties

        /// <summary>
        /// Own_PropertyChanged switches on this same constant, so the name raised by the setter and
        /// the name handled there must stay identical.
        /// </summary>
        public const string HostPrinterPropertyName = "HostPrinter";

        /// <summary>
        /// Current host printer.
        /// </summary>
        public LantavoInstalledPrinter HostPrinter
        {
            get
            {
                return _hostPrinter;
            }
            set
            {
                // Uses reference comparison: assigning an equal but different instance still
                // raises the change and re-registers, while assigning the same instance does
                // nothing.
                if (!ReferenceEquals(_hostPrinter, value))
                {
                    _hostPrinter = value;
                    // Own_PropertyChanged, subscribed in the constructor, handles this name by
                    // moving the media-size subscription to the new printer and rebuilding the
                    // feeder list.
                    OnPropertyChanged(HostPrinterPropertyName);
                }
            }
        }

        public const string GuestPrintersPropertyName = "GuestPrinters";

        /// <summary>
        /// List of guest printers.
        /// </summary>
        public ObservableCollection<LantavoInstalledPrinter> GuestPrinters
        {
            get
            {
                // The backing field is readonly, so consumers always hold the same collection
                // instance; refreshes change its contents in place.
                return _guestPrinters;
            }
        }

        /// <summary>
        /// List of all targets supporting printer API.
        /// </summary>
        public ObservableCollection<ILantavoTarget> Targets
        {
            get
            {
                // GetTargetById and all per-target lookups search this collection.
                return _targets;
            }
        }

        /// <summary>
        /// List of installed printers.
        /// </summary>
        public ObservableCollection<LantavoInstalledPrinter> InstalledPrinters
        {
            get
            {
                // Filled from the same refresh as Targets but sorted by DisplayName; GuestPrinters
                // is a subset of it.
                return _installedPrinters;
            }
        }

        /// <summary>
        /// Currently available print services.
        /// </summary>
        public ObservableCollection<LantavoPrintServiceInfo> PrintServices
        {
            get
            {
                // Its contents are fully replaced on every print-service refresh.
                return _printServices;
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// Raised after every target refresh, once the collections and HostPrinter are updated,
        /// whether or not anything changed.
        /// </summary>
        public event EventHandler<EventArgs> TargetsChanged;

        /// <summary>
        /// Raised only when one of the two item callbacks passed to Targets.UpdateFrom fired during
        /// a refresh.
        /// </summary>
        public event EventHandler<EventArgs> TargetsCollectionChanged;

        #endregion

        #region Constructor & Destructor

        public LantavoTargetController(ILantavoCommunicationContext communicationContext, ILantavoChangesManager changesManager, ILantavoConnectionController connectionController, ILantavoProviders providers)
            : base(communicationContext, changesManager, connectionController)
        {
            // Checked before any field is set or any provider is registered, so a null argument
            // leaves no partial registration.
            if (providers == null)
            {
                throw new ArgumentNullException("providers");
            }

            _hostPrinter = null;
            _guestPrinters = new ObservableCollection<LantavoInstalledPrinter>();
            _targets = new ObservableCollection<ILantavoTarget>();
            _installedPrinters = new ObservableCollection<LantavoInstalledPrinter>();
            _printServices = new ObservableCollection<LantavoPrintServiceInfo>();

            // From here on, code that reads these provider slots reaches this instance, even
            // though the constructor has not yet completed.
            providers.TargetProvider = this;
            providers.MediaSizeProvider = this;

            // Creates and initializes an execution helper and define the action.
            _executorUpdateAllTargetCollections = new LantavoTaskExecutionHelper("TargetController-UpdateAllTargets")
                .SetWorker(UpdateAllTargetCollectionsViaExecutionHelperAsync);

            // Bound to LantavoChanges.PrintServices in FinalizeConstructor below, just as the
            // first helper is bound to LantavoChanges.OnlyTargets.
            _executorUpdatePrintServices = new LantavoTaskExecutionHelper("TargetController-UpdatePrintServices")
                .SetWorker(UpdatePrintServicesViaExecutionHelperAsync);

            _feederInfoList = new ObservableCollection<LantavoRollSizeInfoHelper>();
            // The wrapper wraps each LantavoRollSizeInfoHelper in a checkable item and unwraps it
            // again; the cleanup delegate it receives does nothing.
            _rollSizesWrapper = new LantavoSynchronizedCollectionHolder<LantavoRollSizeInfoHelper, LantavoCheckableRollSizeInfoHelper>(
                                    ConvertFromRollSizeInfo, ConvertToRollSizeInfo, CleanRollSizeInfoHelper);

            // The wrapper's source is the list instance that UpdateFeederInfoListInternal merges
            // into; that field is not reassigned after this point.
            _rollSizesWrapper.SourceItems = _feederInfoList;

            // HostPrinter is still null here, so RegisterHostPrinter subscribes to nothing, and
            // the rebuild leaves the feeder list holding only the "Auto" entry.
            PropertyChanged += Own_PropertyChanged;
            RegisterHostPrinter(HostPrinter);
            UpdateFeederInfoListInternal();
            // Maps each change kind to the helper that refreshes it; the first argument is passed
            // as null.
            FinalizeConstructor(null,
                                new ChangeDictionary
                                    {
                                        {LantavoChanges.OnlyTargets, _executorUpdateAllTargetCollections},
                                        {LantavoChanges.PrintServices, _executorUpdatePrintServices},
                                });
        }

        /// <summary>
        /// Reacts to own property changed events.
        /// </summary>
        /// <param name="sender">The sending instance.</param>
        /// <param name="e">The event arguments.</param>
        private void Own_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A null argument is ignored rather than causing an exception.
            if (e != null)
            {
                switch (e.PropertyName)
                {
                    case HostPrinterPropertyName:
                        // The subscription must move before the rebuild so that later media-size
                        // changes of the new host also trigger rebuilds.
                        RegisterHostPrinter(HostPrinter);
                        UpdateFeederInfoListInternal();
                        break;
                    case MediaIdAsStringPropertyName:
                        // Available sizes are queried with MediaIdAsString, so a new media id
                        // needs only a rebuild, not a re-registration.
                        UpdateFeederInfoListInternal();
                        break;
                }
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Adds a installed printer.
        /// </summary>
        /// <param name="installedPrinter"></param>
        public void AddTarget(LantavoInstalledPrinter installedPrinter)
        {
            // A null printer is ignored without calling the service.
            if (installedPrinter != null)
            {
                // The local lists receive the printer before the service call; because they hold
                // the same instance, the Id assigned from the service's return value is visible
                // through them as well.
                AddTargetToAllLists(installedPrinter);
                installedPrinter.Id = CommunicationContext.Execute(service => service.ServiceAddInstalledPrinter(installedPrinter),
                                                                   "service.ServiceAddInstalledPrinter(installedPrinter)", "AddTarget");
            }
        }

        /// <summary>
        /// Deletes a installed printer.
        /// </summary>
        /// <param name="installedPrinter"></param>
        public void DeleteTarget(LantavoInstalledPrinter installedPrinter)
        {
            if (installedPrinter != null)
            {
                // Local collections are not changed here; they are only rewritten by a later
                // target refresh.
                CommunicationContext.Execute(service => service.ServiceDeleteTarget(installedPrinter.Id), "service.ServiceDeleteTarget(installedPrinter.Id)", "DeleteTarget");
            }
        }

        /// <summary>
        /// Updates a installed printer.
        /// </summary>
        /// <param name="installedPrinter"></param>
        public void UpdateTarget(LantavoInstalledPrinter installedPrinter)
        {
            if (installedPrinter != null)
            {
                // Sends the whole instance; the local copy in the collections is neither replaced
                // nor re-read.
                CommunicationContext.Execute(service => service.ServiceUpdateInstalledPrinter(installedPrinter), "service.ServiceUpdateInstalledPrinter(installedPrinter)", "UpdateTarget");
            }
        }

        public void ExecuteHostPrinterAction(LantavoOpenApiExecuteFunction function, int additionalParameter)
        {
            // Neither argument is checked; both are passed straight to the service.
            CommunicationContext.Execute(service => service.ServiceExecuteHostPrinterAction(function, additionalParameter),
                                         "service.ServiceExecuteHostPrinterAction(function, additionalParameter)", "ExecuteHostPrinterAction");
        }

        public void ResetHostPrinterCounter(LantavoHostPrinterCounterReset option)
        {
            CommunicationContext.Execute(service => service.ServiceResetHostPrinterCounter(option), "service => service.ServiceResetHostPrinterCounter(option)", "ResetHostPrinterCounter");
        }

        /// <summary>
        /// returns ILantavoTarget to given id.
        /// </summary>
        /// <param name="targetId"></param>
        /// <returns>return target if target exist else null</returns>
        public ILantavoTarget GetTargetById(long targetId)
        {
            // Linear search that returns the first target with a matching Id, or null if there is
            // none.
            return Targets.FirstOrDefault(x => x.Id == targetId);
        }

        public LantavoMillimeterSizePlain GetMaximumSize(long targetId, LantavoMediaIdentifier mediaIdentifier)
        {
            // If the target is missing or not an installed printer, or the media identifier is
            // null, this method returns a 0×0 size instead of null.
            LantavoMillimeterSizePlain result = null;
            LantavoInstalledPrinter printer = GetTargetById(targetId) as LantavoInstalledPrinter;
            if (printer != null
                && mediaIdentifier != null)
            {
                result = printer.GetMaximumSize(mediaIdentifier.GetMediaIdAsString());
            }
            else
            {
                // Return an empty instance to work on.
                result = new LantavoMillimeterSizePlain(0, 0);
            }
            return result;
        }

        /// <summary>
        /// Returns null when the Id does not resolve to an installed printer. Otherwise it starts
        /// from the printer's MaximumSize, clamps it to the chosen roll, and can subtract margins.
        /// Example: a maximum of 1600×50000 with a roll whose Id equals mediaSizeId at 914×45000
        /// gives 914×45000. Cropping with left and right borders of 5 each then gives a width of
        /// 904.
        /// </summary>
        public LantavoMillimeterSize GetMaximumSize(long targetId, LantavoMediaIdentifier mediaIdentifier, int mediaSizeId, LantavoFeederType feederType,
                                                bool? doCropOnPrinterMargins)
        {
            LantavoMillimeterSize result = null;
            LantavoInstalledPrinter printer = GetTargetById(targetId) as LantavoInstalledPrinter;
            if (printer != null)
            {
                result = new LantavoMillimeterSize();
                result.Width = printer.MaximumSize.X;
                result.Height = printer.MaximumSize.Y;

                // Force use of width as set for printer if any
                LantavoMediaSize roll = printer.PrinterStateInfo.MediaSizes.MediaSizes.FirstOrDefault(x => x.Id == mediaSizeId);

                // No media size with the requested Id exists on the printer, so the widest
                // available size for the media and feeder is used instead.
                if (roll == null)
                {
                    // Sorted by Width descending, so the widest entry is taken; its width and
                    // height then clamp both dimensions. Null results from the lookup or an empty
                    // list leave the maximum unchanged.
                    LantavoMillimeterSizePlain printerOptimalSize = printer.GetAvailableSizes(mediaIdentifier?.GetMediaIdAsString(), feederType, mediaSizeId)?.OrderByDescending(x => x.Width).FirstOrDefault();
                    if (printerOptimalSize != null)
                    {
                        result.Width = Math.Min(result.Width, printerOptimalSize.Width);
                        result.Height = Math.Min(result.Height, printerOptimalSize.Height);
                        LantavoTracer.TraceInfo("Automatic paneling: Using roll width {0} as largest currently possible", printerOptimalSize.Width);
                    }
                    else
                    {
                        LantavoTracer.TraceInfo("Automatic paneling: Using width {0} as largest size possible by printer", result.Width);
                    }
                }
                else
                {
                    // X and Y of the roll act as width and height limits, so the result never
                    // exceeds either the printer maximum or the roll.
                    result.Width = Math.Min(result.Width, roll.X);
                    result.Height = Math.Min(result.Height, roll.Y);
                    LantavoTracer.TraceInfo("Automatic paneling: Using roll width {0} as set by user", roll.X);
                }

                // A value of true subtracts the Printable margins and false the Sheet margins;
                // null leaves the size uncropped.
                if (doCropOnPrinterMargins != null)
                {
                    var border = printer.PrinterMillimeterBorder(doCropOnPrinterMargins.Value ? LantavoMarginType.Printable : LantavoMarginType.Sheet);
                    result.Width -= border.Left + border.Right;
                    result.Height -= border.Top + border.Bottom;
                }
            }
            return result;
        }

        public IEnumerable<LantavoMillimeterSizePlain> GetSizes(long targetId, LantavoMediaIdentifier mediaIdentifier, LantavoFeederType feederType, int mediaSizeId)
        {
            LantavoInstalledPrinter printer = GetTargetById(targetId) as LantavoInstalledPrinter;
            // Returns null when the target is not found; a null media identifier is passed on as a
            // null media id.
            return printer?.GetSizes(mediaIdentifier?.GetMediaIdAsString(), feederType, mediaSizeId);
        }

        public IEnumerable<LantavoMillimeterSizePlain> GetAvailableSizes(long targetId, LantavoMediaIdentifier mediaIdentifier, LantavoFeederType feederType, int mediaSizeId)
        {
            LantavoInstalledPrinter printer = GetTargetById(targetId) as LantavoInstalledPrinter;
            return printer?.GetAvailableSizes(mediaIdentifier?.GetMediaIdAsString(), feederType, mediaSizeId);
        }

        public IEnumerable<LantavoMillimeterSizePlain> GetPossibleSizes(long targetId, LantavoFeederType feederType, int mediaSizeId)
        {
            LantavoInstalledPrinter printer = GetTargetById(targetId) as LantavoInstalledPrinter;
            // Unlike GetSizes and GetAvailableSizes, this takes no media id, only the feeder type
            // and media size.
            return printer?.GetPossibleSizes(feederType, mediaSizeId);
        }

        public LantavoMillimeterBorder GetPrinterBorder(long targetId, LantavoMarginType marginType)
        {
            LantavoInstalledPrinter printer = GetTargetById(targetId) as LantavoInstalledPrinter;

            if (printer != null)
            {
                var border = printer.PrinterMillimeterBorder(marginType);
                // Copies the values into a new instance; the constructor takes them in the order
                // top, left, bottom, right.
                return new LantavoMillimeterBorder(border.Top, border.Left, border.Bottom, border.Right);
            }
            // dummy (drucker nicht gefunden)
            return new LantavoMillimeterBorder(0, 0, 0, 0);
        }

        public LantavoPlacement GetPlacement(long targetId)
        {
            LantavoInstalledPrinter printer = GetTargetById(targetId) as LantavoInstalledPrinter;
            if (printer != null)
            {
                return printer.Placement;
            }

            // Fallback for an unknown target: automatic anchor roll and rotation, with
            // MaximumWastage set to -1.
            return new LantavoPlacement()
            {
                AnchorRoll = LantavoAnchorRoll.Automatic,
                AutoRotation = LantavoAutoRotation.Automatic,
                MaximumWastage = -1,
            };
        }
        #endregion

        /// <summary>
        /// raises event <see cref="TargetsChanged"/>.
        /// </summary>
        private void OnTargetsChanged()
        {
            // A fresh EventArgs is passed on each raise.
            LantavoNewToolsPortable.Raise(TargetsChanged, this, new EventArgs());
        }

        /// <summary>
        /// raises event <see cref="TargetsCollectionChanged"/>.
        /// </summary>
        private void OnTargetsCollectionChanged()
        {
            LantavoNewToolsPortable.Raise(TargetsCollectionChanged, this, new EventArgs());
        }

        /// <summary>
        /// Updates all target collections (Selected printers).
        /// </summary>
        private async Task UpdateAllTargetCollectionsViaExecutionHelperAsync()
        {
            // When logged off, the service is not called. Both that case and a null reply become
            // an empty array, so the merge below still runs on an empty input.
            IEnumerable<LantavoInstalledPrinter> receivedAllTargets = (ConnectionController.IsLoggedOn
                                          ? CommunicationContext.Execute(service => service.ServiceGetInstalledPrinters(),
                                                                         "service.ServiceGetInstalledPrinters()", "UpdateAllTargetCollectionsViaExecutionHelperAsync")
                                          : null) ?? new LantavoInstalledPrinter[0];
            // The trace reads, for example, "was not called: 0 targets" when logged off.
            LantavoTracer.TraceDebug(@"""service.ServiceGetInstalledPrinters()"" was {0}called: {1} targets.", ConnectionController.IsLoggedOn ? "" : "not ", receivedAllTargets.Count());

            // Null entries are dropped. Targets keeps the service order, while the installed and
            // guest lists are sorted by DisplayName.
            List<LantavoInstalledPrinter> allTargets = receivedAllTargets.Where(x => x != null).ToList();
            List<LantavoInstalledPrinter> installedPrinters = allTargets.OfType<LantavoInstalledPrinter>().OrderBy(x => x.DisplayName).ToList();
            List<LantavoInstalledPrinter> guestPrinters = installedPrinters.Where(x => x.IsGuestPrinter).ToList();

            // All collection and property changes happen inside this delegate; awaiting it means
            // the worker completes only after the merge has run.
            await LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
            {
                bool raiseTragetsCollectionChangedEvent = false;
                // Items are matched by IdComparer, and a match gets its properties copied from the
                // received item rather than being replaced, so existing references stay valid. The
                // two final callbacks only set the flag.
                Targets.UpdateFrom(allTargets,
                                   LantavoTarget.IdComparer,
                                   delegate (ILantavoTarget target, ILantavoTarget other) { target.CopyPropertiesFrom(other); },
                                   (target) => { raiseTragetsCollectionChangedEvent = true; },
                                   (target) => { raiseTragetsCollectionChangedEvent = true; });

                // Both use the same Id comparer; GuestPrinters is built from the already sorted
                // list, filtered to IsGuestPrinter.
                InstalledPrinters.UpdateCollectionFrom(installedPrinters, LantavoTarget.IdComparer);
                GuestPrinters.UpdateCollectionFrom(guestPrinters, LantavoTarget.IdComparer);

                // Computed after the merge so it reflects the new Targets; because the setter
                // compares references, re-registration and rebuild happen only when a different
                // instance comes back.
                HostPrinter = Targets.HostPrinter();

                OnTargetsChanged();
                if (raiseTragetsCollectionChangedEvent)
                {
                    // Trace calls bracket the event, so the log shows when its handlers start and
                    // finish.
                    LantavoJobQueuesController.TraceTargetsTest("before raising TargetsCollectionChanged");
                    OnTargetsCollectionChanged();
                    LantavoJobQueuesController.TraceTargetsTest("after  raising TargetsCollectionChanged");
                }
            });
        }

        /// <summary>
        /// Updates available print services.
        /// </summary>
        private async Task UpdatePrintServicesViaExecutionHelperAsync()
        {
            // Same logged-on and null handling as the target refresh: both cases yield an empty
            // sequence.
            IEnumerable<LantavoPrintServiceInfo> receivedPrintServices = (ConnectionController.IsLoggedOn
                                                 ? CommunicationContext.Execute(service => service.ServiceGetPrintServiceInfos(),
                                                                                "service.ServiceGetPrintServiceInfos()", "UpdatePrintServicesViaExecutionHelperAsync")
                                                 : null) ?? new LantavoPrintServiceInfo[0];
            await LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
            {
                // A full clear and re-add rather than a merge, so item identity is not kept across
                // refreshes.
                PrintServices.Clear();
                foreach (var receivedPrintService in receivedPrintServices)
                {
                    PrintServices.Add(receivedPrintService);
                }
            });
        }

        /// <summary>
        /// Adds a target to all corresponding lists.
        /// </summary>
        /// <param name="target">The target to add.</param>
        private void AddTargetToAllLists(ILantavoTarget target)
        {
            // Items are appended without an Id check and without the DisplayName order that a
            // refresh applies.
            Targets.Add(target);
            var installedPrinter = target as LantavoInstalledPrinter;
            // Only installed printers also go into InstalledPrinters, and only guest ones into
            // GuestPrinters as well.
            if (installedPrinter != null)
            {
                InstalledPrinters.Add(installedPrinter);
                if (installedPrinter.IsGuestPrinter)
                {
                    GuestPrinters.Add(installedPrinter);
                }
            }
        }

        #region Fields

        /// <summary>
        /// Execution helpers for updating the targets and the print services.
        /// </summary>
        private readonly LantavoTaskExecutionHelper _executorUpdateAllTargetCollections;
        private readonly LantavoTaskExecutionHelper _executorUpdatePrintServices;
        
        /// <summary>
        /// Value behind HostPrinter; _registeredHostPrinter below is the printer whose media-size
        /// subscription is actually active.
        /// </summary>
        private LantavoInstalledPrinter _hostPrinter;
        private readonly ObservableCollection<LantavoInstalledPrinter> _guestPrinters;
        private readonly ObservableCollection<ILantavoTarget> _targets;
        private readonly ObservableCollection<LantavoInstalledPrinter> _installedPrinters;
        private readonly ObservableCollection<LantavoPrintServiceInfo> _printServices;

        #endregion

        #region Public non-model properties

        /// <summary>
        /// collection wrapper for the list box
        /// </summary>
        public LantavoSynchronizedCollectionHolder<LantavoRollSizeInfoHelper, LantavoCheckableRollSizeInfoHelper> RollSizesWrapper
        {
            get
            {
                return _rollSizesWrapper;
            }
        }

        public string MediaIdAsString
        {
            get
            {
                return _mediaIdAsString;
            }
            set
            {
                // string.Equals treats two nulls as equal and compares ordinally, so only a real
                // change raises the property change and triggers a rebuild.
                if (string.Equals(_mediaIdAsString, value))
                {
                    return;
                }

                _mediaIdAsString = value;
                OnPropertyChanged(MediaIdAsStringPropertyName);
            }
        }

        #endregion

        #region Non-public non-model members
        private string _mediaIdAsString;
        public const string MediaIdAsStringPropertyName = "MediaIdAsString";
        /// <summary>
        /// Entries count as the same roll when both FeederMediaSizeId and FeederType match; width,
        /// height and name are not part of identity, so merging copies them into the existing
        /// entry.
        /// </summary>
        private static readonly IEqualityComparer<LantavoRollSizeInfoHelper> _rollSizeInfoHelperComparer =
            new LantavoDelegateComparer<LantavoRollSizeInfoHelper>((a, b) => a.FeederMediaSizeId == b.FeederMediaSizeId && a.FeederType == b.FeederType);
        private readonly LantavoSynchronizedCollectionHolder<LantavoRollSizeInfoHelper, LantavoCheckableRollSizeInfoHelper> _rollSizesWrapper;
        private ObservableCollection<LantavoRollSizeInfoHelper> _feederInfoList;
        private LantavoInstalledPrinter _registeredHostPrinter;

        /// <summary>
        /// Passed to the wrapper as its conversion from a source item to a checkable item.
        /// </summary>
        private LantavoCheckableRollSizeInfoHelper ConvertFromRollSizeInfo(LantavoRollSizeInfoHelper rollSizeInfo)
        {
            return new LantavoCheckableRollSizeInfoHelper(rollSizeInfo);
        }

        /// <summary>
        /// Reverse conversion: returns the wrapped source item itself.
        /// </summary>
        private LantavoRollSizeInfoHelper ConvertToRollSizeInfo(LantavoCheckableRollSizeInfoHelper checkableRollSizeInfo)
        {
            return checkableRollSizeInfo.RollSizeInfo;
        }

        private void CleanRollSizeInfoHelper(LantavoRollSizeInfoHelper rollSizeInfo, LantavoCheckableRollSizeInfoHelper checkableRollSizeInfo)
        {
            // Intentionally empty to prevent automatic deselection
        }

        /// <summary>
        /// Rebuilds the list of roll sizes offered for the host printer.
        /// </summary>
        private void UpdateFeederInfoListInternal()
        {
            // The list is rebuilt from scratch on each call and always begins with an Automatic
            // "Auto" entry, even when there is no host printer.
            var possibleInfos = new List<LantavoRollSizeInfoHelper>();
            possibleInfos.Add(new LantavoRollSizeInfoHelper(LantavoFeederType.Automatic, "Auto"));

            var otherPossibleSizes = new List<LantavoRollSizeInfoHelper>();

            // Set once the first Other feeder has been queried; sizes from later Other feeders are
            // ignored.
            bool postScriptPrintersConlySupportAutomaticRollWidthDetermined = false;
            if (_hostPrinter != null)
            {
                // Only feeders whose Installed.Installed is true contribute sizes.
                var installedFeeders = _hostPrinter.PrinterStateInfo.Feeders.Where(x => x.Installed.Installed);
                // Custom and Automatic are each queried once, even when several installed feeders
                // share that type; every query passes -1 as the media size id.
                bool customWidthRetrieved = false;
                bool autoWidthRetrieved = false;
                foreach (var feeder in installedFeeders)
                {
                    IEnumerable<LantavoMillimeterSizePlain> currentAvailablesizes = null;
                    IEnumerable<LantavoMillimeterSizePlain> currentPossiblesizes = null;
                    IEnumerable<LantavoMillimeterSizePlain> currentOtherPossiblesizes = null;
                    // Feeder types other than Other, Custom and Automatic add no entries.
                    switch (feeder.Type)
                    {
                        case LantavoFeederType.Other:
                            if (!postScriptPrintersConlySupportAutomaticRollWidthDetermined)
                            {
                                currentOtherPossiblesizes = _hostPrinter.GetPossibleSizes(feeder.Type, -1);
                                currentAvailablesizes = _hostPrinter.GetAvailableSizes(MediaIdAsString, feeder.Type, -1);
                                postScriptPrintersConlySupportAutomaticRollWidthDetermined = true;
                            }
                            break;
                        case LantavoFeederType.Custom:
                            if (!customWidthRetrieved)
                            {
                                customWidthRetrieved = true;
                                currentAvailablesizes = _hostPrinter.GetAvailableSizes(MediaIdAsString, feeder.Type, -1);
                                currentPossiblesizes = _hostPrinter.GetPossibleSizes(feeder.Type, -1);
                            }

                            break;
                        case LantavoFeederType.Automatic:
                            if (!autoWidthRetrieved)
                            {
                                autoWidthRetrieved = true;
                                currentAvailablesizes = _hostPrinter.GetAvailableSizes(MediaIdAsString, feeder.Type, -1);
                                currentPossiblesizes = _hostPrinter.GetPossibleSizes(feeder.Type, -1);
                            }

                            break;
                    }
                    if (currentPossiblesizes != null)
                    {
                        foreach (var possibleSize in currentPossiblesizes)
                        {
                            // An entry is flagged when an available size with the same Id exists.
                            // Example: possible Ids 1, 2 and 3 with only Id 2 available flag only
                            // the entry for Id 2.
                            possibleInfos.Add(new LantavoRollSizeInfoHelper(feeder.Type, possibleSize.Id, currentAvailablesizes?.FirstOrDefault(x => x.Id == possibleSize.Id) != null,
                                                                        possibleSize.Width, possibleSize.Height, possibleSize.DisplayName));
                        }
                    }
                    if (currentOtherPossiblesizes != null)
                    {
                        foreach (var possibleSize in currentOtherPossiblesizes)
                        {
                            // Same flagging rule, but these entries are held back and appended
                            // after all other feeders.
                            var isSelected = currentAvailablesizes?.FirstOrDefault(x => x.Id == possibleSize.Id) != null;
                            otherPossibleSizes.Add(new LantavoRollSizeInfoHelper(feeder.Type, possibleSize.Id, isSelected,
                                                                             possibleSize.Width, possibleSize.Height, possibleSize.DisplayName));
                        }
                    }
                }
            }
            // The Other entries therefore always come after the Custom and Automatic entries,
            // whatever order the feeders appear in.
            if (postScriptPrintersConlySupportAutomaticRollWidthDetermined)
            {
                possibleInfos.AddRange(otherPossibleSizes);
            }

            // Merges by the feeder type and size id comparer; matched entries get their content
            // copied so that wrapper items tied to them stay in place.
            _feederInfoList.UpdateFrom(possibleInfos, _rollSizeInfoHelperComparer, (entry, other) =>
            {
                entry.CopyContentFrom(other);
            });
        }

        /// <summary>
        /// Keeps at most one subscription alive through this path: the old host is unsubscribed
        /// before the new one, which may be null, is subscribed.
        /// </summary>
        private void RegisterHostPrinter(LantavoInstalledPrinter newHostPrinter)
        {
            // Compared by reference, so calling again with the same printer does not add a second
            // handler.
            if (!ReferenceEquals(_registeredHostPrinter, newHostPrinter))
            {
                if (_registeredHostPrinter != null)
                {
                    _registeredHostPrinter.PrinterStateInfo.MediaSizes.MediaSizes.CollectionChanged -= HostPrinterMediaSizes_CollectionChanged;
                }
                _registeredHostPrinter = newHostPrinter;
                if (_registeredHostPrinter != null)
                {
                    _registeredHostPrinter.PrinterStateInfo.MediaSizes.MediaSizes.CollectionChanged += HostPrinterMediaSizes_CollectionChanged;
                }
            }
        }

        /// <summary>
        /// Any change to the registered host's media-size collection rebuilds the feeder list, on
        /// whichever thread raises CollectionChanged.
        /// </summary>
        private void HostPrinterMediaSizes_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            UpdateFeederInfoListInternal();
        }
        #endregion
    }
}
