namespace De.DorraRo.Model
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;
    using De.DorraRo;

    /// <summary>
    /// A job kept as the pattern of new jobs: a default, a user's template, the last used settings of a client, ...
    /// </summary>
    [DataContract(IsReference = true)]
    public class LantavoJobTemplate : LantavoJobDefinitionEntityBase, ILantavoEntityId<Guid>, ILantavoJobDefinitionEntity<LantavoJobTemplate>, ILantavoDeepCloneWithoutParent<LantavoJobTemplate>
    {
        public LantavoJobTemplate()
        {
        }

        /// <summary>
        /// A template without ID of <paramref name="jobItem"/> (which may be null).
        /// </summary>
        public LantavoJobTemplate(LantavoJobItem jobItem)
        {
            this.JobItem = jobItem;
            this.DisplayName = jobItem?.JobTitle;
        }

        public LantavoJobTemplate(LantavoJobItem jobItem, Guid id, LantavoTemplateType templateType)
            : this(jobItem)
        {
            this.Id = id;
            this.TemplateType = templateType;
        }

        [DataMember]
        public Guid Id { get; set; }

        [DataMember]
        public LantavoTemplateType TemplateType { get; set; }

        [DataMember]
        public string DisplayName { get; set; }

        /// <summary>
        /// The client whose template this is (for templates of the last used settings).
        /// </summary>
        [DataMember]
        public Guid ClientId { get; set; }

        [DataMember]
        public virtual LantavoJobItem JobItem { get; set; }

        public override IEnumerable<string> NonParentNavigationPropertyNamesWithoutFileDetail
        {
            get { return new[] { nameof(this.JobItem) }; }
        }

        protected override IEnumerable<string> ParentNavigationPropertyNames
        {
            get { return new string[0]; }
        }

        public LantavoJobTemplate DeepCloneWithoutParent()
        {
            return LantavoDataContractCloner.Clone(this);
        }
    }
}
