namespace De.Lantavo.Client.Common.Controllers {
    /// <summary>
    /// Contains all possible <see cref="ILantavoJobInfo"/> ChangedActions.
    /// </summary>
    public enum LantavoJobInfoChangedAction {
        /// <summary>
        /// If an item got added.
        /// </summary>
        Add,

        /// <summary>
        /// If an item got removed.
        /// </summary>
        Remove,
    }
}
