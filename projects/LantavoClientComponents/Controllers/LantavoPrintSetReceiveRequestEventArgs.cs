namespace De.Lantavo.Client.Common.Controllers
{
    using System;
    using De.DorraRo;
    using De.DorraRo.Model;

    /// <summary>
    /// Asks the listeners whether the client accepts the print set; a listener sets <see cref="Accepted"/>.
    /// </summary>
    public class LantavoPrintSetReceiveRequestEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LantavoPrintSetReceiveRequestEventArgs"/> class.
        /// </summary>
        public LantavoPrintSetReceiveRequestEventArgs(LantavoPrintSet printSet, bool? accepted)
        {
            this.PrintSet = printSet;
            this.Accepted = accepted;
        }

        /// <summary>
        /// Gets the the print set.
        /// </summary>
        public LantavoPrintSet PrintSet { get; }

        /// <summary>
        /// Gets or sets whether the client accepts it; null: undecided.
        /// </summary>
        public bool? Accepted { get; set; }
    }
}
