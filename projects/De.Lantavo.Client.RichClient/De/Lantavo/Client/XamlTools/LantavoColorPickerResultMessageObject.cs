using System;
using De.DorraRo.Model;

namespace De.Lantavo.Client.XamlTools
{
    /// <summary>
    /// Message: the area preview answers a colour picker request with the picked rectangle (null: none picked).
    /// </summary>
    public class LantavoColorPickerResultMessageObject
    {
        /// <summary>
        /// Initializes the message with the picker mode, the picked rectangle and the id of the request.
        /// </summary>
        public LantavoColorPickerResultMessageObject(LantavoColorPickerMode mode, LantavoRelativeRectangle rectangle, Guid requestId)
        {
            this.Mode = mode;
            this.Rectangle = rectangle;
            this.RequestId = requestId;
        }

        /// <summary>
        /// Gets the picker mode of the request.
        /// </summary>
        public LantavoColorPickerMode Mode { get; private set; }

        /// <summary>
        /// Gets the picked rectangle, or null when the picker was switched off before a pick.
        /// </summary>
        public LantavoRelativeRectangle Rectangle { get; private set; }

        /// <summary>
        /// Gets the id of the answered request.
        /// </summary>
        public Guid RequestId { get; private set; }
    }
}
