using System;
using De.DorraRo.Model;

namespace De.Lantavo.Client.XamlTools
{
    /// <summary>
    /// A rectangle was picked in the area preview for a filter view model's colour picker.
    /// </summary>
    public class LantavoColorPickerEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes the event arguments with the picker mode and the picked rectangle.
        /// </summary>
        public LantavoColorPickerEventArgs(LantavoColorPickerMode mode, LantavoRelativeRectangle rectangle)
        {
            this.Mode = mode;
            this.Rectangle = rectangle;
        }

        /// <summary>
        /// Gets what the rectangle is measured for.
        /// </summary>
        public LantavoColorPickerMode Mode { get; private set; }

        /// <summary>
        /// Gets the picked rectangle, relative to the job area.
        /// </summary>
        public LantavoRelativeRectangle Rectangle { get; private set; }
    }
}
