namespace De.DorraRo.Model
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Runtime.Serialization;

    /// <summary>
    /// A piece of a job area that is printed as one sheet or roll section; its objects are the printed copies.
    /// </summary>
    [DataContract(IsReference = true)]
    public class LantavoJobPanel : LantavoJobDefinitionEntityBase, ILantavoEntityId, ILantavoEntityId<long>, ILantavoJobDefinitionEntity<LantavoJobPanel>, ILantavoDeepCloneWithoutParent<LantavoJobPanel>
    {
        private LantavoChildCollection<LantavoJobObject> _jobObjects;

        public LantavoJobPanel()
        {
            this.Id = LantavoIdGenerator.NewId64();
            this.Copies = 1;
        }

        [DataMember]
        public long Id { get; set; }

        [DataMember]
        public virtual LantavoJobArea JobArea { get; set; }

        [DataMember]
        public string DisplayName { get; set; }

        [DataMember]
        public int DisplayNumber { get; set; }

        [DataMember]
        public int Copies { get; set; }

        [DataMember]
        public virtual Collection<LantavoJobObject> JobObjects
        {
            get { return _jobObjects ?? (_jobObjects = new LantavoChildCollection<LantavoJobObject>((x, add) => x.JobPanel = add ? this : null)); }
            set
            {
                if (ReferenceEquals(this.JobObjects, value)) return;
                var items = value?.ToList() ?? new List<LantavoJobObject>();
                this.JobObjects.Clear();
                items.ForEach(this.JobObjects.Add);
            }
        }

        public override IEnumerable<string> NonParentNavigationPropertyNamesWithoutFileDetail
        {
            get { return new[] { nameof(this.JobObjects) }; }
        }

        protected override IEnumerable<string> ParentNavigationPropertyNames
        {
            get { return new[] { nameof(this.JobArea) }; }
        }

        public LantavoJobPanel DeepCloneWithoutParent()
        {
            return this.DeepCloneWithoutParent<LantavoJobPanel>();
        }
    }
}
