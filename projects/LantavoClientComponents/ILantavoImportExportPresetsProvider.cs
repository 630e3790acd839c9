/*
 * Contract for importing and exporting presets. Each direction has a prepare method and an apply
 * method that take the same enabled and additional containers, plus a one-call method that needs
 * only a file name and a stamp image path.
 */
using De.DorraRo;
using De.DorraRo.PresetImportExport;

namespace De.Lantavo.Client.Common
{
    public interface ILantavoImportExportPresetsProvider
    {
        bool PrepareImportPresets(string fileName, LantavoEnabledListOfEnabledListEntriesContainer enabledContainer, LantavoListOfListEntriesContainer additionalContainer);

        /// <summary>
        /// Checks resources for the enabled container and reports the result as a string.
        /// </summary>
        string CheckResources(LantavoEnabledListOfEnabledListEntriesContainer enabledContainer);

        void ApplyImportPresets(LantavoEnabledListOfEnabledListEntriesContainer enabledContainer, LantavoListOfListEntriesContainer additionalContainer, string stampImagePath);

        /// <summary>
        /// One-call import variant that takes no containers and returns a bool.
        /// </summary>
        bool ImportPresets(string fileName, string stampImagePath);

        bool PrepareExportPresets(LantavoEnabledListOfEnabledListEntriesContainer enabledContainer, LantavoListOfListEntriesContainer additionalContainer, string stampImagePath);

        void ApplyExportPresets(string fileName, LantavoEnabledListOfEnabledListEntriesContainer enabledContainer, LantavoListOfListEntriesContainer additionalContainer);

        /// <summary>
        /// One-call export counterpart of ImportPresets.
        /// </summary>
        bool ExportPresets(string fileName, string stampImagePath);
    }
}
