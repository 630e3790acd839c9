namespace De.DorraRo.Model
{
    /// <summary>
    /// What <see cref="LantavoAccountingFieldContainer.Merge"/> changed.
    /// </summary>
    public class LantavoAccountingFieldContainerMergeResult
    {
        /// <summary>
        /// Gets or sets whether the field itself (name, restriction) changed.
        /// </summary>
        public bool ContainerUpdated { get; set; }

        public bool ItemsUpdated { get; set; }

        public bool ActiveItemsUpdated { get; set; }
    }
}
