using System;

namespace De.Lantavo.Client.XamlTools.ViewModelHelpers
{
    /// <summary>
    /// Tells which operation the window layout persistor executed.
    /// </summary>
    public class LantavoWindowLayoutPersistorOperationEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes the arguments.
        /// </summary>
        public LantavoWindowLayoutPersistorOperationEventArgs(bool loadOperation, bool isReset)
        {
            this.LoadOperation = loadOperation;
            this.IsReset = isReset;
        }

        /// <summary>
        /// Gets whether a layout was applied to the window (loaded or reset), not saved.
        /// </summary>
        public bool LoadOperation { get; private set; }

        /// <summary>
        /// Gets whether the layout was reset.
        /// </summary>
        public bool IsReset { get; private set; }
    }
}
