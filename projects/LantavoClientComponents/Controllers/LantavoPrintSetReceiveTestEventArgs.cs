namespace De.Lantavo.Client.Common.Controllers
{
    using System;
    using De.DorraRo;
    using De.DorraRo.Model;

    /// <summary>
    /// Asks the listeners whether the client accepts a test print set for the printer with the id; a listener sets <see cref="Accepted"/>.
    /// </summary>
    public class LantavoPrintSetReceiveTestEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LantavoPrintSetReceiveTestEventArgs"/> class.
        /// </summary>
        public LantavoPrintSetReceiveTestEventArgs(long printerId, bool? accepted)
        {
            this.PrinterId = printerId;
            this.Accepted = accepted;
        }

        /// <summary>
        /// Gets the id of the printer the test is for.
        /// </summary>
        public long PrinterId { get; }

        /// <summary>
        /// Gets or sets whether the client accepts it; null: undecided.
        /// </summary>
        public bool? Accepted { get; set; }
    }
}
