namespace De.Lantavo.Client.Common
{
    using System;

    /// <summary>
    /// Tells that the preview work of a context started or ended.
    /// </summary>
    public class LantavoIsBusyChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LantavoIsBusyChangedEventArgs"/> class.
        /// </summary>
        public LantavoIsBusyChangedEventArgs(Guid customId, bool isBusy)
        {
            this.CustomId = customId;
            this.IsBusy = isBusy;
        }

        /// <summary>
        /// Gets the context.
        /// </summary>
        public Guid CustomId { get; }

        /// <summary>
        /// Gets a value indicating whether work of the context is pending.
        /// </summary>
        public bool IsBusy { get; }
    }
}
