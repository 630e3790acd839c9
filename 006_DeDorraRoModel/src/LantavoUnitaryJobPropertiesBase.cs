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
