namespace De.DorraRo.Model
{
    /// <summary>
    /// An item of the job creator's list that the user selects: a job file, page or area.
    /// </summary>
    public interface ILantavoJobCreationListItem
    {
        /// <summary>
        /// Gets the item above this one (page: its file, file: its job), or null.
        /// </summary>
        ILantavoJobCreationListItem Parent { get; }
    }
}
