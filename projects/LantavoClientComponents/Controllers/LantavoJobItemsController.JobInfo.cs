/*
 * Keeps the per-job state that the job items controller tracks for one job being prepared, and
 * raises a change notification whenever one of its properties actually changes. Most properties
 * are plain stored values, while WasReopened, NextFileIndex and IsSubmittable are derived from the
 * assigned JobItem. Assigning JobItem detaches the handlers from the previous item, its accounting
 * setting and the provider's allowed secure printing modes. It then attaches them to the new ones
 * and recomputes the derived values. After that, item and accounting-setting notifications keep
 * IsSubmittable current, and Retire detaches everything once the info is no longer used.
 */
using System;
using System.ComponentModel;
using System.Linq;
using De.DorraRo;
using De.DorraRo.Model;

namespace De.Lantavo.Client.Common.Controllers
{
    public partial class LantavoJobItemsController
    {
        /// <summary>
        /// Maintains infos about a preparable job of the <see cref="LantavoJobItemsController"/>.
        /// </summary>

        private sealed partial class LantavoJobItemsControllerJobInfo
            : ILantavoClientJobInfoReadOnly
        {
            #region fields
            /// <summary>
            /// Shared source of the secure printing modes that count as allowed.
            /// UpdateIsSubmittable checks the item's mode against its collection, and
            /// SubscribeEvents observes that collection; it is dereferenced without a null check
            /// whenever JobItem changes.
            /// </summary>
            private readonly ILantavoSecurePrintingValidationProvider _securePrintingValidationProvider;
            /// <summary>
            /// The exact accounting object the accounting handler is currently attached to, typed
            /// as INotifyPropertyChanged. It stays null while there is no item or the item has no
            /// accounting setting.
            /// </summary>
            private INotifyPropertyChanged _subscribedAccountingSetting;
            #endregion fields
            #region constructors

            /// <summary>
            /// jobKey may be null. The provider must not be null, because the first non-null
            /// JobItem assignment subscribes to its collection.
            /// </summary>
            public LantavoJobItemsControllerJobInfo(Guid? jobKey, ILantavoSecurePrintingValidationProvider securePrintingValidationProvider)
            {
                JobKey = jobKey;
                // The backing fields already hold these default values, so these assignments
                // return early without notifying, and no subscriptions exist until a non-null
                // JobItem is assigned.
                JobItem = null;
                TemplateId = Guid.Empty;
                WorkingTemplate = null;
                CustomId = null;
                _securePrintingValidationProvider = securePrintingValidationProvider;
            }
            #endregion constructors
            #region INotifyPropertyChanged members

            /// <summary>
            /// Each constant equals the name of the property it is raised for, so listeners can
            /// compare PropertyName against these constants instead of literal strings.
            /// </summary>
            public const string JobKeyPropertyName = "JobKey";
            public const string JobItemPropertyName = "JobItem";
            public const string WasReopenedPropertyName = "WasReopened";
            public const string NextFileIndexPropertyName = "NextFileIndex";
            public const string IsSubmittablePropertyName = "IsSubmittable";
            public const string ResultPropertyName = "Result";
            public const string TemplateIdPropertyName = "TemplateId";
            public const string WorkingTemplatePropertyName = "WorkingTemplate";
            public const string CustomIdPropertyName = "CustomId";
            public const string TargetIdPropertyName = "TargetId";
            public const string DoColorDetectionPropertyName = "DoColorDetection";
            public const string IgnoreFileExtensionCheckPropertyName = "IgnoreFileExtensionCheck";
            public const string RequiresValidationPropertyName = "RequiresValidation";
            #endregion INotifyPropertyChanged members
            #region ILantavoClientJobInfoReadOnly members

            private Guid? _jobKey;

            public Guid? JobKey
            {
                get
                {
                    return _jobKey;
                }
                set
                {
                    // The nullable comparison is lifted: null to null counts as equal and raises
                    // nothing, while going from null to a key and back notifies once each way.
                    if (_jobKey != value)
                    {
                        _jobKey = value;
                        OnPropertyChanged(JobKeyPropertyName);
                    }
                }
            }

            private LantavoJobItem _jobItem;

            public LantavoJobItem JobItem
            {
                get
                {
                    return _jobItem;
                }
                set
                {
                    // Reassigning the same item returns here, so that item does not get its
                    // handlers attached a second time.
                    if (_jobItem != value)
                    {
                        // Detach from the previous item and its accounting setting before
                        // replacing it, so a retired item can no longer raise IsSubmittable
                        // updates on this info.
                        UnsubscribeEvents();
                        _jobItem = value;
                        // Derived state is recomputed only after the new subscriptions exist, so a
                        // change raised by the new item cannot slip in between. With a null item
                        // WasReopened and IsSubmittable end false and NextFileIndex ends 0.
                        SubscribeEvents();
                        UpdateWasReopened();
                        UpdateNextFileIndex();
                        UpdateIsSubmittable();
                        // JobItem is announced last, so a listener reacting to it already sees the
                        // derived flags computed for the new item.
                        OnPropertyChanged(JobItemPropertyName);
                    }
                }
            }

            private bool _wasReopened;

            public bool WasReopened
            {
                get
                {
                    return _wasReopened;
                }
                // Set from UpdateWasReopened, which this class calls when JobItem is assigned;
                // JobItem_PropertyChanged does not refresh it, so a later status change on the
                // same item is not picked up here.
                private set
                {
                    if (_wasReopened != value)
                    {
                        _wasReopened = value;
                        OnPropertyChanged(WasReopenedPropertyName);
                    }
                }
            }

            private int _nextFileIndex;

            public int NextFileIndex
            {
                get
                {
                    return _nextFileIndex;
                }
                // Reset to the file count by UpdateNextFileIndex on each JobItem assignment, and
                // advanced through IncrementNextFileIndex.
                private set
                {
                    if (_nextFileIndex != value)
                    {
                        _nextFileIndex = value;
                        OnPropertyChanged(NextFileIndexPropertyName);
                    }
                }
            }

            private bool _isSubmittable;

            public bool IsSubmittable
            {
                get
                {
                    return _isSubmittable;
                }
                // Private so the value comes from UpdateIsSubmittable; outside code reads it and
                // listens for its notification.
                private set
                {
                    if (_isSubmittable != value)
                    {
                        _isSubmittable = value;
                        OnPropertyChanged(IsSubmittablePropertyName);
                    }
                }
            }

            private LantavoJobItemResult _result;

            public LantavoJobItemResult Result
            {
                get
                {
                    return _result;
                }
                set
                {
                    // Compared with the != operator, so unless LantavoJobItemResult defines its
                    // own equality this is a reference check, and a different instance with the
                    // same content still notifies.
                    if (_result != value)
                    {
                        _result = value;
                        OnPropertyChanged(ResultPropertyName);
                    }
                }
            }

            private Guid _templateId;

            public Guid TemplateId
            {
                get
                {
                    return _templateId;
                }
                set
                {
                    // Guid compares by value, so assigning an equal id raises nothing.
                    if (_templateId != value)
                    {
                        _templateId = value;
                        OnPropertyChanged(TemplateIdPropertyName);
                    }
                }
            }

            private LantavoJobItem _workingTemplate;

            public LantavoJobItem WorkingTemplate
            {
                get
                {
                    return _workingTemplate;
                }
                set
                {
                    if (_workingTemplate != value)
                    {
                        // This is a separate item from JobItem, and no handlers are attached to
                        // it, so its changes do not feed into IsSubmittable.
                        _workingTemplate = value;
                        OnPropertyChanged(WorkingTemplatePropertyName);
                    }
                }
            }

            private Guid? _customId;

            public Guid? CustomId
            {
                get
                {
                    return _customId;
                }
                set
                {
                    if (_customId != value)
                    {
                        _customId = value;
                        OnPropertyChanged(CustomIdPropertyName);
                    }
                }
            }

            private long _targetId;

            public long TargetId
            {
                get
                {
                    return _targetId;
                }
                set
                {
                    if (_targetId != value)
                    {
                        _targetId = value;
                        OnPropertyChanged(TargetIdPropertyName);
                    }
                }
            }

            private bool _doColorDetection;

            public bool DoColorDetection
            {
                get
                {
                    return _doColorDetection;
                }
                set
                {
                    if (_doColorDetection != value)
                    {
                        _doColorDetection = value;
                        OnPropertyChanged(DoColorDetectionPropertyName);
                    }
                }
            }

            private bool _ignoreFileExtensionCheck;

            public bool IgnoreFileExtensionCheck
            {
                get
                {
                    return _ignoreFileExtensionCheck;
                }
                set
                {
                    if (_ignoreFileExtensionCheck != value)
                    {
                        _ignoreFileExtensionCheck = value;
                        OnPropertyChanged(IgnoreFileExtensionCheckPropertyName);
                    }
                }
            }

            private bool _requiresValidation;

            public bool RequiresValidation
            {
                get
                {
                    return _requiresValidation;
                }
                set
                {
                    if (_requiresValidation != value)
                    {
                        _requiresValidation = value;
                        OnPropertyChanged(RequiresValidationPropertyName);
                    }
                }
            }
            #endregion ILantavoClientJobInfoReadOnly members
            #region item members

            public void IncrementNextFileIndex()
            {
                // The counter is seeded from the current file count whenever JobItem is set; with
                // three files the next file gets index 3.
                NextFileIndex++;
            }

            /// <summary>
            /// Call once the info leaves use: it removes the handlers that otherwise keep this info
            /// attached to the item and to the shared allowed-modes collection.
            /// </summary>
            public void Retire()
            {
                // Only the handlers are removed: JobItem and the other values stay in place, and a
                // later JobItem assignment attaches handlers again.
                UnsubscribeEvents();
            }
            #endregion item members
            #region private members

            private void SubscribeEvents()
            {
                // With no item, only the allowed-modes subscription below is made.
                if (_jobItem != null)
                {
                    _jobItem.PropertyChanged += JobItem_PropertyChanged;

                    if (_jobItem.AccountingSetting != null)
                    {
                        _subscribedAccountingSetting = _jobItem.AccountingSetting;
                        _subscribedAccountingSetting.PropertyChanged += JobItem_AccountingSetting_PropertyChanged;
                    }
                }

                // The allowed-modes subscription is made even when there is no job item, so
                // Subscribe and Unsubscribe must always be called as a pair to avoid adding the
                // handler twice.
                _securePrintingValidationProvider.AllowedSecurePrintingModes.CollectionChanged += AllowedSecurePrintingModes_CollectionChanged;
            }

            /// <summary>
            /// The accounting handler is removed from the setting it was attached to, even if
            /// AccountingSetting was replaced after subscribing.
            /// </summary>
            private void UnsubscribeEvents()
            {
                if (_jobItem != null)
                {
                    _jobItem.PropertyChanged -= JobItem_PropertyChanged;

                    if (_subscribedAccountingSetting != null)
                    {
                        _subscribedAccountingSetting.PropertyChanged -= JobItem_AccountingSetting_PropertyChanged;
                        _subscribedAccountingSetting = null;
                    }
                }

                // Removed regardless of the item, matching the unconditional add in
                // SubscribeEvents.
                _securePrintingValidationProvider.AllowedSecurePrintingModes.CollectionChanged -= AllowedSecurePrintingModes_CollectionChanged;
            }

            private void UpdateWasReopened()
            {
                // HasAny tests whether the item's status flags include the reopened flag.
                WasReopened = JobItem != null && JobItem.GetStatuses().HasAny(LantavoProcessingStatuses.WasReopened);
            }

            private void UpdateNextFileIndex()
            {
                // The next file index equals the number of files already attached, so indices stay
                // consecutive after a reopened job is loaded.
                NextFileIndex = JobItem != null ? JobItem.JobFiles.Count : 0;
            }

            private void UpdateIsSubmittable()
            {
                // A job is submittable only when all of these hold: fully prepared; for non-scan
                // jobs the unitary processing is not busy; at least one file; a valid accounting
                // setting; a secure printing mode the provider allows; and not oversized.
                if (JobItem != null)
                {
                    // Example: a scan job with PreparationStatus AllReady, UnitaryActive Busy, two
                    // files, a valid accounting setting, an allowed mode and not oversized
                    // evaluates to true, since the scan test satisfies the inner clause. The same
                    // job with a non-scan type evaluates to false because of Busy. The && chain
                    // stops at the first false term, so AccountingSetting.Valid is read only when
                    // the setting is not null.
                    IsSubmittable =
                         (
                            JobItem.PreparationStatus == LantavoPreparationStatuses.AllReady
                            &&
                            (
                                JobItem.JobType.HasAny(LantavoJobTypes.Scan)
                                ||
                                JobItem.UnitaryActive != LantavoProcessStatus.Busy
                            )
                        )
                        && JobItem.JobFiles.Any() && JobItem.AccountingSetting != null && JobItem.AccountingSetting.Valid
                        && _securePrintingValidationProvider.AllowedSecurePrintingModes.Contains(JobItem.SecurePrintingMode)
                        && JobItem.UnitaryIsOversized == false;
                }
                else
                {
                    IsSubmittable = false;
                }
            }

            private void JobItem_AccountingSetting_PropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                // Exceptions are traced and swallowed so that a failure here does not propagate
                // into the object raising the event; IsSubmittable then keeps its previous value.
                try
                {
                    // Only the Valid flag takes part in the submittable rule, so other accounting
                    // changes are ignored here.
                    if (e.PropertyName == "Valid")
                    {
                        UpdateIsSubmittable();
                    }
                }
                catch (Exception ex)
                {
                    LantavoTracer.TraceException(ex);
                }
            }

            private void JobItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                // Each name listed here is a job item property read by UpdateIsSubmittable; when
                // the rule reads a new property, add its name here too or the flag will go stale.
                try
                {
                    if (e.PropertyName == "PreparationStatus")
                    {
                        UpdateIsSubmittable();
                    }
                    else if (e.PropertyName == "UnitaryActive")
                    {
                        UpdateIsSubmittable();
                    }
                    else if (e.PropertyName == "UnitaryIsOversized")
                    {
                        UpdateIsSubmittable();
                    }
                    else if (e.PropertyName == "SecurePrintingMode")
                    {
                        UpdateIsSubmittable();
                    }
                    else if (e.PropertyName == "AccountingSetting")
                    {
                        // The item now points at a different accounting object, so the handler
                        // moves from the old object to the new one. Without this, Valid changes on
                        // the new setting would be missed while the old setting would keep calling
                        // in.
                        if (_subscribedAccountingSetting != null)
                        {
                            _subscribedAccountingSetting.PropertyChanged -= JobItem_AccountingSetting_PropertyChanged;
                        }
                        // May be null; then nothing is attached and UpdateIsSubmittable yields
                        // false.
                        _subscribedAccountingSetting = JobItem.AccountingSetting;
                        if (_subscribedAccountingSetting != null)
                        {
                            _subscribedAccountingSetting.PropertyChanged += JobItem_AccountingSetting_PropertyChanged;
                        }
                        UpdateIsSubmittable();
                    }
                }
                catch (Exception ex)
                {
                    // Traced and swallowed, as in the accounting handler, so the item's
                    // notification finishes for its raiser even if the rewiring or the rule
                    // throws.
                    LantavoTracer.TraceException(ex);
                }
            }
            #endregion private members
        }
    }
}
