namespace De.Lantavo.Client.Common.Controllers {
    /// <summary>
    /// Contains all possible <see cref="ILantavoJobItem"/> ChangedActions.
    /// </summary>
    public enum LantavoJobItemChangedAction {
        /// <summary>
        /// If an item got added.
        /// </summary>
        Add,

        /// <summary>
        /// If an item got removed.
        /// </summary>
        Remove,

        /// <summary>
        /// If an item got replaced.
        /// </summary>
        Replace,

        ItemAdded = Add,
        ItemRemoved = Remove,
        ItemChanged = Replace,
    }
}
