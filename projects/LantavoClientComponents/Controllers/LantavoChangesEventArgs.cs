namespace De.Lantavo.Client.Common.Controllers
{
    using System;
    using De.DorraRo;

    /// <summary>
    /// The changes the server reported.
    /// </summary>
    public class LantavoChangesEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LantavoChangesEventArgs"/> class.
        /// </summary>
        public LantavoChangesEventArgs(LantavoChanges changes)
        {
            this.Changes = changes;
        }

        /// <summary>
        /// Gets the changes.
        /// </summary>
        public LantavoChanges Changes { get; }
    }
}
