namespace De.DorraRo.Model
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.Serialization;

    /// <summary>
    /// Base of the job entities that are edited as one (job, file, page, area): a unitary value is the value that all
    /// job areas below the entity share.
    /// </summary>
    [DataContract(IsReference = true)]
    public abstract class LantavoUnitaryJobPropertiesBase : LantavoJobDefinitionEntityBase
    {
        /// <summary>
        /// Whether the job objects of the entity are printed: Active (none is marked not to be printed), Inactive (all
        /// are), NotUpdated (they differ or there are none yet), Busy (an object is on its way to a printer).
        /// Setting Active or Inactive marks every object.
        /// </summary>
        public LantavoProcessStatus UnitaryActive
        {
            get
            {
                var statuses = this.UnitaryJobAreas().SelectMany(x => x.AllJobObjects()).Select(x => x.Status).ToList();
                if (statuses.Any(x => x.HasAny(LantavoProcessingStatuses.Processing | LantavoProcessingStatuses.Sending | LantavoProcessingStatuses.Printing | LantavoProcessingStatuses.GeneratingPrintFile)))
                    return LantavoProcessStatus.Busy;
                if (statuses.Count == 0 || statuses.Select(x => x.HasFlag(LantavoProcessingStatuses.DoNotPrint)).Distinct().Count() != 1)
                    return LantavoProcessStatus.NotUpdated;
                return statuses[0].HasFlag(LantavoProcessingStatuses.DoNotPrint) ? LantavoProcessStatus.Inactive : LantavoProcessStatus.Active;
            }
            set
            {
                if (value != LantavoProcessStatus.Active && value != LantavoProcessStatus.Inactive)
                    return;
                foreach (var jobObject in this.UnitaryJobAreas().SelectMany(x => x.AllJobObjects()))
                {
                    jobObject.Status = value == LantavoProcessStatus.Inactive ? jobObject.Status | LantavoProcessingStatuses.DoNotPrint : jobObject.Status & ~LantavoProcessingStatuses.DoNotPrint;
                }

                this.OnPropertyChanged(nameof(this.UnitaryActive));
            }
        }

        /// <summary>
        /// True when an area, scaled, does not fit on the widest media of its target even when turned; false when all
        /// fit or their target is unknown.
        /// </summary>
        public bool UnitaryIsOversized
        {
            get { return this.UnitaryJobAreas().Any(x => x.IsOversized()); }
        }

        /// <summary>
        /// Sets the target of every area of the entity (none: no target).
        /// </summary>
        public ILantavoTarget UnitaryTarget
        {
            get
            {
                var targetId = this.Unitary(x => x.TargetId, 0L);
                return targetId != 0 ? this.Providers?.TargetProvider?.GetTargetById(targetId) : null;
            }

            set
            {
                foreach (var jobArea in this.UnitaryJobAreas())
                {
                    jobArea.TargetId = value?.Id ?? 0;
                }

                this.OnPropertyChanged(nameof(this.UnitaryTarget));
            }
        }

        /// <summary>
        /// The print quality of the areas of the entity, edited as one.
        /// </summary>
        public LantavoUnitaryPrintQualitySetting UnitaryPrintQualitySetting
        {
            get { return new LantavoUnitaryPrintQualitySetting(this.UnitaryJobAreas().Select(x => x.PrintQualitySetting)); }
        }

        /// <summary>
        /// Sets the print mode (and the tag it was chosen by) of every area of the entity.
        /// </summary>
        public LantavoPrintModeSubset UnitaryPrintModeSubset
        {
            get
            {
                var identifier = this.Unitary(x => x.PrintModeIdentifier, null);
                return identifier != null ? new LantavoPrintModeSubset { Identifier = LantavoDataContractCloner.Clone(identifier) } : null;
            }

            set
            {
                foreach (var jobArea in this.UnitaryJobAreas())
                {
                    jobArea.PrintModeIdentifier = jobArea.PrintModeIdentifier ?? new LantavoPrintModeIdentifier();
                    jobArea.PrintModeIdentifier.UpdateComplexFrom(value?.Identifier);
                }

                this.OnPropertyChanged(nameof(this.UnitaryPrintModeSubset));
            }
        }

        /// <summary>
        /// The scaling of the areas of the entity, edited as one.
        /// </summary>
        public LantavoUnitaryScalingSetting UnitaryScalingSetting
        {
            get { return new LantavoUnitaryScalingSetting(this.UnitaryJobAreas().Select(x => x.ScalingSetting)); }
        }

        /// <summary>
        /// The placement of the areas of the entity, edited as one.
        /// </summary>
        public LantavoUnitaryPlacementSetting UnitaryPlacementSetting
        {
            get { return new LantavoUnitaryPlacementSetting(this.UnitaryJobAreas().Select(x => x.PlacementSetting)); }
        }

        /// <summary>
        /// Sets whether only the inked area of every page of the entity is printed.
        /// </summary>
        public bool UnitaryIsInkedArea
        {
            set
            {
                this.CallOnObjectGraph(x => ((LantavoJobPage)x).IsInkedArea = value, x => x is LantavoJobPage, null, null);
                this.OnPropertyChanged(nameof(this.UnitaryIsInkedArea));
            }
        }

        /// <summary>
        /// The rotation the user chose for all areas of the entity (None where they differ); setting it rotates every
        /// area.
        /// </summary>
        public LantavoRotation UnitaryUserRotation
        {
            get { return this.Unitary(x => x.UserRotation, LantavoRotation.None); }
            set
            {
                foreach (var jobArea in this.UnitaryJobAreas())
                {
                    jobArea.UserRotation = value;
                }

                this.OnPropertyChanged(nameof(this.UnitaryUserRotation));
            }
        }

        /// <summary>
        /// The mirroring of all areas of the entity (None where they differ); setting it mirrors every area.
        /// </summary>
        public LantavoMirroring UnitaryMirroring
        {
            get { return this.Unitary(x => x.Mirroring, LantavoMirroring.None); }
            set
            {
                foreach (var jobArea in this.UnitaryJobAreas())
                {
                    jobArea.Mirroring = value;
                }

                this.OnPropertyChanged(nameof(this.UnitaryMirroring));
            }
        }

        /// <summary>
        /// The media size all areas of the entity request from the feeder, or -1.
        /// </summary>
        public int UnitaryFeederMediaSizeId
        {
            get { return this.Unitary(x => x.RequestedFeederMediaSizeId, -1); }
        }

        /// <summary>
        /// The stamp preset all areas of the entity use, or null.
        /// </summary>
        public LantavoStampPreset UnitaryStamp
        {
            get
            {
                var stampId = this.Unitary(x => x.StampId, 0L);
                return stampId != 0 ? this.Providers?.StampPresetProvider?.FindActiveListEntryById((int)stampId) : null;
            }
        }

        /// <summary>
        /// Takes over the unitary values (target, media, rotation, scaling, placement, ...) of the first area of
        /// <paramref name="source"/> into every area of this entity; ids, children and parents stay.
        /// </summary>
        public void CopyUnitaryContentFrom(LantavoUnitaryJobPropertiesBase source)
        {
            var sourceArea = source?.UnitaryJobAreas().FirstOrDefault();
            if (sourceArea == null)
                return;
            foreach (var jobArea in this.UnitaryJobAreas())
            {
                jobArea.CopyContentFrom(sourceArea, LantavoCopyContentMode.KeepNonRelatedPropertiesAndRelationships, forceUseBackAndForth: true);
            }

            this.OnPropertyChanged(string.Empty);
        }

        /// <summary>
        /// The value all areas of the entity share, or <paramref name="nonUnitary"/> where they differ or there are none.
        /// </summary>
        protected TValue Unitary<TValue>(System.Func<LantavoJobArea, TValue> read, TValue nonUnitary)
        {
            var values = this.UnitaryJobAreas().Select(read).Distinct().Take(2).ToList();
            return values.Count == 1 ? values[0] : nonUnitary;
        }

        /// <summary>
        /// The job areas the unitary values are read from: the area itself, or every area below the entity.
        /// </summary>
        protected IEnumerable<LantavoJobArea> UnitaryJobAreas()
        {
            var jobAreas = new List<LantavoJobArea>();
            this.CallOnObjectGraph(x => jobAreas.Add((LantavoJobArea)x), x => x is LantavoJobArea, null, null);
            return jobAreas;
        }
    }
}
