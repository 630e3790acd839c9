using System;

namespace De.Lantavo.Client.XamlTools.ViewModelHelpers
{
    /// <summary>
    /// Message: open the preset administration on the presets of a type.
    /// </summary>
    public class LantavoPresetAdministrationMessageObject
    {
        /// <summary>
        /// Initializes the message with the preset type to show.
        /// </summary>
        public LantavoPresetAdministrationMessageObject(Type presetType)
        {
            this.PresetType = presetType;
        }

        /// <summary>
        /// Gets the type of the presets to show.
        /// </summary>
        public Type PresetType { get; private set; }
    }
}
