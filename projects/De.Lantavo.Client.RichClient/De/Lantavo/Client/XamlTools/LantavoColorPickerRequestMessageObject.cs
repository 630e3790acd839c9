using System;

namespace De.Lantavo.Client.XamlTools
{
    /// <summary>
    /// Message: a filter view model asks the area preview to let the user pick a rectangle (the same mode again
    /// switches the picker off).
    /// </summary>
    public class LantavoColorPickerRequestMessageObject
    {
        /// <summary>
        /// Initializes the message with the picker mode and the id its result will carry.
        /// </summary>
        public LantavoColorPickerRequestMessageObject(LantavoColorPickerMode mode, Guid requestId)
        {
            this.Mode = mode;
            this.RequestId = requestId;
        }

        /// <summary>
        /// Gets the requested picker mode.
        /// </summary>
        public LantavoColorPickerMode Mode { get; private set; }

        /// <summary>
        /// Gets the id of the request.
        /// </summary>
        public Guid RequestId { get; private set; }
    }
}
