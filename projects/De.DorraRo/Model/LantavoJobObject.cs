namespace De.DorraRo.Model
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;
    using De.DorraRo;

    /// <summary>
    /// One printed copy of a job panel: its processing status, why it waits, and what printing it cost.
    /// </summary>
    [DataContract(IsReference = true)]
    public class LantavoJobObject : LantavoJobDefinitionEntityBase, ILantavoEntityId, ILantavoEntityId<long>, ILantavoJobDefinitionEntity<LantavoJobObject>, ILantavoDeepCloneWithoutParent<LantavoJobObject>
    {
        private LantavoProcessingStatuses _status;

        public LantavoJobObject()
        {
            this.Id = LantavoIdGenerator.NewId64();
            this.UsedFeederMediaSizeId = -1;
            // A new object belongs to a job being edited (opened); submitting sets it waiting.
            this._status = LantavoProcessingStatuses.Open;
        }

        [DataMember]
        public long Id { get; set; }

        [DataMember]
        public virtual LantavoJobPanel JobPanel { get; set; }

        [DataMember]
        public LantavoProcessingStatuses Status
        {
            get { return _status; }
            set { this.SetProperty(ref _status, value, nameof(this.Status)); }
        }

        [DataMember]
        public LantavoWaitingReasons WaitingReason { get; set; }

        [DataMember]
        public int SetNumber { get; set; }

        [DataMember]
        public int CopyNumber { get; set; }

        [DataMember]
        public DateTime? FinishedAt { get; set; }

        [DataMember]
        public long AttachedTargetId { get; set; }

        [DataMember]
        public long PrintTaskId { get; set; }

        [DataMember]
        public int UsedFeederMediaSizeId { get; set; }

        /// <summary>
        /// The rotation the object was printed with.
        /// </summary>
        [DataMember]
        public LantavoRotation EffectiveRotation { get; set; }

        [DataMember]
        public LantavoColorantColor UsedMonochromeColorant { get; set; }

        [DataMember]
        public virtual LantavoCostTrackingData CostTrackingData { get; set; }

        public override IEnumerable<string> NonParentNavigationPropertyNamesWithoutFileDetail
        {
            get { return new[] { nameof(this.CostTrackingData) }; }
        }

        protected override IEnumerable<string> ParentNavigationPropertyNames
        {
            get { return new[] { nameof(this.JobPanel) }; }
        }

        /// <summary>
        /// A deep copy of the object (its job included).
        /// </summary>
        /// <summary>
        /// Whether the object may still be changed: nothing of it went to a printer yet.
        /// </summary>
        public bool CanBeChanged
        {
            get { return !this.Status.HasAny(LantavoProcessingStatuses.PrintSetSent | LantavoProcessingStatuses.Sending | LantavoProcessingStatuses.SentToPrinter | LantavoProcessingStatuses.Printing | LantavoProcessingStatuses.GeneratingPrintFile | LantavoProcessingStatuses.CompletedPrintOut); }
        }

        public LantavoJobObject DeepClone()
        {
            return LantavoDataContractCloner.Clone(this);
        }

        public LantavoJobObject DeepCloneWithoutParent()
        {
            return this.DeepCloneWithoutParent<LantavoJobObject>();
        }
    }
}
