using System;
using De.DorraRo.Model;

namespace De.Lantavo.Client.XamlTools.ViewModelHelpers
{
    /// <summary>
    /// Message: the preset administration offers a new preset, made from the current job, to be named and added.
    /// </summary>
    public class LantavoPresetAdministrationAddNewPresetMessageObject
    {
        /// <summary>
        /// Initializes the message with the new preset and its type.
        /// </summary>
        public LantavoPresetAdministrationAddNewPresetMessageObject(ILantavoListEntry preset, Type presetType)
        {
            this.Preset = preset;
            this.PresetType = presetType;
        }

        /// <summary>
        /// Gets the new preset.
        /// </summary>
        public ILantavoListEntry Preset { get; private set; }

        /// <summary>
        /// Gets the type of the new preset.
        /// </summary>
        public Type PresetType { get; private set; }
    }
}
