/*
 * Moves user presets between the client's preset controllers and a single XML file, in both
 * directions. Export copies the visible Default-tagged entries of each present controller into an
 * enabled container, and stamp images into an additional container. The two containers are then
 * merged and serialized with the known-type list. Import deserializes a file and splits its
 * entries into the same two containers; stamp presets can be font-checked, and each remaining type
 * is sent to its controller, with stamp images renamed and uploaded first. The Prepare and Apply
 * methods run in that order, and ImportPresets and ExportPresets chain them.
 */
using De.Lantavo.Client.Common.Controllers;
using De.DorraRo;
using De.DorraRo.FileSystem;
using De.DorraRo.Model;
using De.DorraRo.PresetImportExport;
using Ninject;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace De.Lantavo.Client.Common
{
    /// <summary>
    /// Provides import and export functionality for various preset types within the LANTAVO client application. This class
    /// manages the IO operations related to stamps, print properties, pricing entries, and associated resources, using
    /// injected controllers for each preset type. It ensures that imported presets are validated and filtered based on
    /// enabled controllers, and that exported presets include all necessary resources for reliable transfer.
    /// </summary>
    public class LantavoImportExportPresetsProvider : ILantavoImportExportPresetsProvider
    {
        /// <summary>
        /// Written into the export header's ReaderModule name, so every exported file records the
        /// full assembly identity of this provider.
        /// </summary>
        private static readonly string ASSEMBLY_FULL_NAME = typeof(LantavoImportExportPresetsProvider).Assembly.FullName;

        /// <summary>
        /// Tag for a binary resource that holds a stamp image. AddImages writes it on export, and
        /// AddImageResource only picks up resources carrying this exact value on import.
        /// </summary>
        private const string STAMP_PRESET_RESOURCE_IMAGE = "STAMP_PRESET_RESOURCE_IMAGE";

        /// <summary>
        /// Bit masks that sort notification entries into job, machine and metered containers on
        /// export. An entry is put into each container whose mask shares at least one bit with its
        /// Notifications value, so an entry with mixed flags is exported more than once.
        /// </summary>
        private const int JOB_NOTIFICATIONS_MASK = (int)LantavoNotificationTypes.JobNotifications;
        /// <summary>
        /// Machine notifications are every flag except the validation mask, the job flags and the
        /// metered flags. It may refer to METERED_NOTIFICATIONS_MASK declared below because
        /// constants are resolved regardless of their textual order.
        /// </summary>
        private const int MACHINE_NOTIFICATIONS_MASK = (int)(LantavoNotificationTypes.EVERYTHING & ~LantavoNotificationTypes.MaskValidation & ~LantavoNotificationTypes.JobNotifications & ~(LantavoNotificationTypes)METERED_NOTIFICATIONS_MASK);
        private const int METERED_NOTIFICATIONS_MASK = (int)(LantavoNotificationTypes.MeterReport | LantavoNotificationTypes.MeteredEmailSending);

        /// <summary>
        /// All types that are deserialized from import/export preset file. Without this list, the deserializing procedure fails sometimes.
        /// </summary>
        private static readonly Type[] _importExportKnownTypes = new Type[]
        {
            typeof(LantavoPrintQualityPreset),
            typeof(LantavoStampPreset),
            typeof(LantavoScalingPlacementPreset),
            typeof(LantavoScanQualityPreset),
            typeof(LantavoHpglPreset),
            typeof(LantavoPsPreset),
            typeof(LantavoFoldingPreset),
            typeof(LantavoFileFormatOutputPreset),
            typeof(LantavoNotificationEntry),
            typeof(LantavoJobNotificationEntry),
            typeof(LantavoMachineNotificationEntry),
            typeof(LantavoMeteredNotificationEntry),
            typeof(LantavoPageSizeHelper),
            typeof(LantavoImageEntry),
            typeof(LantavoFontEntry),
            typeof(LantavoTechnicalLabelPreset)
        };

        /// <summary>
        /// Each controller covers one preset type. A null controller makes that type skip silently
        /// on import (null-conditional calls) and on export (if blocks), so the file and the import
        /// cover only the types that have a controller.
        /// </summary>
        private readonly ILantavoPageSizeController _pageSizeController;
        private readonly ILantavoListEntryController<LantavoPrintQualityPreset> _printQualityPresetController;
        private readonly ILantavoListEntryController<LantavoStampPreset> _stampPresetController;
        private readonly ILantavoListEntryController<LantavoScalingPlacementPreset> _scalingPlacementPresetController;
        private readonly ILantavoListEntryController<LantavoScanQualityPreset> _scanQualityPresetController;
        private readonly ILantavoListEntryController<LantavoHpglPreset> _hpglPresetController;
        private readonly ILantavoListEntryController<LantavoPsPreset> _psPresetController;
        private readonly ILantavoListEntryController<LantavoFoldingPreset> _foldingPresetController;
        private readonly ILantavoFileFormatOutputPresetController _fileFormatOutputPresetController;
        private readonly ILantavoListEntryController<LantavoTechnicalLabelPreset> _technicalLabelPresetController;
        private readonly ILantavoListEntryController<LantavoNotificationEntry> _notificationPresetController;
        private readonly ILantavoListEntryController<LantavoFontEntry> _fontEntryController;
        private readonly ILantavoListEntryController<LantavoImageEntry> _imageEntryController;
        /// <summary>
        /// Used only by FileUpload, which starts a StampImage file interaction for an image written
        /// to a temporary file during import.
        /// </summary>
        private readonly ILantavoFileTransferController _fileTransferController;

        /// <summary>
        /// Initializes a new instance of the <see cref="LantavoImportExportPresetsProvider"/> class.
        /// </summary>
        /// <param name="pageSizeController">The page size controller for providing a <see cref="T:LantavoPageSizeHelper"/> list.</param>
        /// <param name="printQualityPresetController">The print quality preset controller for providing a <see cref="T:LantavoPrintQualityPreset"/> list.</param>
        /// <param name="stampPresetController">The stamp preset controller for providing a <see cref="T:LantavoStampPreset"/> list and the image resource.</param>
        /// <param name="scalingPlacementPresetController">The scaling placement preset controller for providing a <see cref="T:LantavoScalingPlacementPreset"/> list.</param>
        /// <param name="scanQualityPresetController">The scan quality preset controller for providing a <see cref="T:LantavoScanQualityPreset"/> list.</param>
        /// <param name="hpglPresetController">The HPGL preset controller for providing a <see cref="T:LantavoHpglPreset"/> list.</param>
        /// <param name="psPresetController">The PostScript preset controller for providing a <see cref="T:LantavoPsPreset"/> list.</param>
        /// <param name="foldingPresetController">The folding preset controller for providing a <see cref="T:LantavoFoldingPreset"/> list.</param>
        /// <param name="fileFormatOutputPresetController">The file format preset controller for providing a <see cref="T:LantavoFileFormatOutputPreset"/> list.</param>
        /// <param name="technicalLabelPresetController">The technical label preset controller for providing a <see cref="T:LantavoTechnicalLabelPreset"/> list.</param>
        /// <param name="notificationPresetController">The notification preset controller for providing a <see cref="T:LantavoNotificationEntry"/> list.</param>
        /// <param name="fontEntryController">The font controller for providing a <see cref="T:LantavoFontEntry"/> list.</param>
        /// <param name="imageEntryController">The image controller for providing a <see cref="T:LantavoImageEntry"/> list and for uploading the image resource.</param>
        /// <param name="fileTransferController">The file transfer controller (for uploading the image resource).</param>
        [Inject]
        public LantavoImportExportPresetsProvider(
            ILantavoPageSizeController pageSizeController,
            ILantavoListEntryController<LantavoPrintQualityPreset> printQualityPresetController,
            ILantavoListEntryController<LantavoStampPreset> stampPresetController,
            ILantavoListEntryController<LantavoScalingPlacementPreset> scalingPlacementPresetController,
            ILantavoListEntryController<LantavoScanQualityPreset> scanQualityPresetController,
            ILantavoListEntryController<LantavoHpglPreset> hpglPresetController,
            ILantavoListEntryController<LantavoPsPreset> psPresetController,
            ILantavoListEntryController<LantavoFoldingPreset> foldingPresetController,
            ILantavoFileFormatOutputPresetController fileFormatOutputPresetController,
            ILantavoListEntryController<LantavoNotificationEntry> notificationPresetController,
            ILantavoListEntryController<LantavoFontEntry> fontEntryController,
            ILantavoListEntryController<LantavoImageEntry> imageEntryController,
            ILantavoFileTransferController fileTransferController,
            ILantavoListEntryController<LantavoTechnicalLabelPreset> technicalLabelPresetController)
        {
            // Missing dependencies are only traced, not rejected. Construction always succeeds,
            // and the affected preset types drop out of import and export later.
            if (pageSizeController == null)
            {
                LantavoTracer.TraceInfo("{0} is null", "pageSizeController");
            }
            if (printQualityPresetController == null)
            {
                LantavoTracer.TraceInfo("{0} is null", "printQualityPresetController");
            }
            if (stampPresetController == null)
            {
                LantavoTracer.TraceInfo("{0} is null", "stampPresetController");
            }
            if (scalingPlacementPresetController == null)
            {
                LantavoTracer.TraceInfo("{0} is null", "scalingPlacementPresetController");
            }
            if (scanQualityPresetController == null)
            {
                LantavoTracer.TraceInfo("{0} is null", "scanQualityPresetController");
            }
            if (hpglPresetController == null)
            {
                LantavoTracer.TraceInfo("{0} is null", "hpglPresetController");
            }
            if (psPresetController == null)
            {
                LantavoTracer.TraceInfo("{0} is null", "psPresetController");
            }
            if (foldingPresetController == null)
            {
                LantavoTracer.TraceInfo("{0} is null", "foldingPresetController");
            }
            if (fileFormatOutputPresetController == null)
            {
                LantavoTracer.TraceInfo("{0} is null", "fileFormatOutputPresetController");
            }
            if (notificationPresetController == null)
            {
                LantavoTracer.TraceInfo("{0} is null", "notificationPresetController");
            }
            if (fontEntryController == null)
            {
                LantavoTracer.TraceInfo("{0} is null", "fontEntryController");
            }
            if (imageEntryController == null)
            {
                LantavoTracer.TraceInfo("{0} is null", "imageEntryController");
            }
            if (fileTransferController == null)
            {
                LantavoTracer.TraceInfo("{0} is null", "fileTransferController");
            }
            if (technicalLabelPresetController == null)
            {
                LantavoTracer.TraceInfo("{0} is null", "technicalLabelPresetController");
            }

            // Controllers are stored as given, including nulls. The instance keeps no other state,
            // so the same provider can run several imports and exports one after another.
            this._pageSizeController = pageSizeController;
            this._printQualityPresetController = printQualityPresetController;
            this._stampPresetController = stampPresetController;
            this._scalingPlacementPresetController = scalingPlacementPresetController;
            this._scanQualityPresetController = scanQualityPresetController;
            this._hpglPresetController = hpglPresetController;
            this._psPresetController = psPresetController;
            this._foldingPresetController = foldingPresetController;
            this._fileFormatOutputPresetController = fileFormatOutputPresetController;
            this._notificationPresetController = notificationPresetController;
            this._fontEntryController = fontEntryController;
            this._imageEntryController = imageEntryController;
            this._fileTransferController = fileTransferController;
            this._technicalLabelPresetController = technicalLabelPresetController;
        }

        /// <summary>
        /// Verifies the preset containers.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <param name="enabledContainer">The enabled container that must be refilled.</param>
        /// <param name="additionalContainer">The additional container that contains resources as images and fonts that must be refilled.</param>
        /// <returns>true if successful.</returns>
        /// <exception cref="ArgumentNullException"></exception>
        /// <exception cref="ArgumentException"></exception>
        public bool PrepareImportPresets(string fileName,
            LantavoEnabledListOfEnabledListEntriesContainer enabledContainer, LantavoListOfListEntriesContainer additionalContainer)
        {
            // Null arguments throw ArgumentNullException before the empty-name check, so a null
            // fileName never reaches the ArgumentException path.
            if (fileName == null) throw new ArgumentNullException("fileName");
            if (enabledContainer == null) throw new ArgumentNullException("enabledContainer");
            if (additionalContainer == null) throw new ArgumentNullException("additionalContainer");
            if (string.IsNullOrEmpty(fileName)) throw new ArgumentException("File name is empty", "fileName");

            // deserialize
            var rawContainer = LantavoXmlManager.DeserializeFrom<LantavoListOfListEntriesContainer>(fileName, _importExportKnownTypes);

            // check version of file
            if (rawContainer.Header.HeaderVersion == "1")
            {
                // Only header version "1" is understood. For that version every entry container
                // gets its ids reset before routing, so imported entries are not tied to ids from
                // the exporting side.
                foreach (var entry in rawContainer.Entries)
                {
                    // ResetIds runs on every container, page sizes included. The page-size block
                    // below then also clears ids that ResetIds does not reach, the group
                    // references.
                    entry.ResetIds();
                    if (entry.FullName == typeof(LantavoPageSizeHelper).FullName)
                    {
                        foreach (var entryItem in entry.Entries)
                        {
                            // GroupId (= Id of LantavoPageSizeGroup) and Id (of LantavoPageSizeGroupHelper) stored in the file can point to an invalid group.
                            // So groupId and Id of LantavoPageSizeGroupHelper were overriden to be 0.
                            LantavoPageSizeHelper helper = (LantavoPageSizeHelper)entryItem;
                            // The cast assumes each item in a LantavoPageSizeHelper container
                            // really is that type. The group id and the helper id are both forced
                            // to 0 so that later matching does not bind them to an unrelated local
                            // group.
                            helper.GroupId = (0);
                            helper.PageSizeGroupHelper.Id = 0;
                        }
                    }
                }
                // presets go to enabledContainer, images and fonts go to additionalContainer
                enabledContainer.UpdateFrom(rawContainer, x =>
                    x.FullName != typeof(LantavoImageEntry).FullName && x.FullName != typeof(LantavoFontEntry).FullName);
                // The two predicates are exact complements, so each raw entry container is copied
                // into exactly one target: images and fonts into additionalContainer, everything
                // else into enabledContainer.
                additionalContainer.UpdateFrom(rawContainer, x =>
                    x.FullName == typeof(LantavoImageEntry).FullName || x.FullName == typeof(LantavoFontEntry).FullName);
            }
            else
            {
                // With an unsupported version neither container is changed. The return value then
                // reflects only what enabledContainer held before the call; for the fresh
                // containers passed by ImportPresets, that is false.
                LantavoTracer.TraceWarning(
                    "Unsupported file-version. Found {0}, expected {1}",
                    rawContainer.Header.HeaderVersion, "1");
            }

            // True means at least one preset container was routed for import. Images and fonts
            // alone do not count.
            return enabledContainer.Count > 0;
        }

        /// <summary>
        /// Applies enabled import presets and additional data.
        /// </summary>
        /// <param name="enabledContainer">The enabled container that contains only enabled entries and is used internally.</param>
        /// <param name="additionalContainer">The additional container that contains additional data as images or fonts and has been used internally.</param>
        /// <param name="stampImagePath">Path to stamp images.</param>
        /// <exception cref="ArgumentException">enabledContainer
        /// or
        /// additionalContainer</exception>
        public void ApplyImportPresets(
            LantavoEnabledListOfEnabledListEntriesContainer enabledContainer,
            LantavoListOfListEntriesContainer additionalContainer,
            string stampImagePath)
        {
            if (enabledContainer == null) throw new ArgumentException("enabledContainer");
            if (additionalContainer == null) throw new ArgumentException("additionalContainer");

            // Apply works on a plain container built from enabledContainer, not on
            // enabledContainer itself. Any IsEnabled flags cleared earlier, for example by
            // CheckResources, take effect only through this conversion.
            var importContainer = new LantavoListOfListEntriesContainer(enabledContainer);

            // if there are additional entries, then add them now
            foreach (var entry in importContainer.Entries)
            {
                // Dispatch compares the stored FullName strings with the type names, one branch
                // per preset type. A new preset type needs a branch here, an export block in
                // PrepareExportPresets and an entry in the known-type list.
                if (entry.FullName == typeof(LantavoPageSizeHelper).FullName)
                {
                    // Page sizes are not a list controller of their own; they are written through
                    // the helper controller that the page size controller exposes.
                    _pageSizeController?.PageSizeHelperController.AddOrUpdateListEntries(entry.Entries);
                }
                else if (entry.FullName == typeof(LantavoPrintQualityPreset).FullName)
                {
                    _printQualityPresetController?.AddOrUpdateListEntries(entry.Entries);
                }
                else if (entry.FullName == typeof(LantavoStampPreset).FullName)
                {
                    // The image resource is handled before the stamps are added because
                    // AddImageResource can rewrite a stamp's ImagePath to a unique file name.
                    // Adding the stamps first would store the old path.
                    AddImageResource(additionalContainer, entry, stampImagePath);
                    _stampPresetController?.AddOrUpdateListEntries(entry.Entries);
                }
                else if (entry.FullName == typeof(LantavoScalingPlacementPreset).FullName)
                {
                    _scalingPlacementPresetController?.AddOrUpdateListEntries(entry.Entries);
                }
                else if (entry.FullName == typeof(LantavoScanQualityPreset).FullName)
                {
                    _scanQualityPresetController?.AddOrUpdateListEntries(entry.Entries);
                }
                else if (entry.FullName == typeof(LantavoHpglPreset).FullName)
                {
                    _hpglPresetController?.AddOrUpdateListEntries(entry.Entries);
                }
                else if (entry.FullName == typeof(LantavoPsPreset).FullName)
                {
                    _psPresetController?.AddOrUpdateListEntries(entry.Entries);
                }
                else if (entry.FullName == typeof(LantavoFoldingPreset).FullName)
                {
                    _foldingPresetController?.AddOrUpdateListEntries(entry.Entries);
                }
                else if (entry.FullName == typeof(LantavoFileFormatOutputPreset).FullName)
                {
                    _fileFormatOutputPresetController?.AddOrUpdateListEntries(entry.Entries);
                }
                else if (entry.FullName == typeof(LantavoTechnicalLabelPreset).FullName)
                {
                    _technicalLabelPresetController?.AddOrUpdateListEntries(entry.Entries);
                }
                else if (entry.FullName == typeof(LantavoNotificationEntry).FullName ||
                    entry.FullName == typeof(LantavoJobNotificationEntry).FullName ||
                    entry.FullName == typeof(LantavoMachineNotificationEntry).FullName ||
                    entry.FullName == typeof(LantavoMeteredNotificationEntry).FullName)
                {
                    // The three notification containers created on export and the base type all go
                    // to the single notification controller. An entry exported into several
                    // containers is therefore added or updated more than once.
                    _notificationPresetController?.AddOrUpdateListEntries(entry.Entries);
                }
                else
                {
                    // Image and font containers should not arrive here because
                    // PrepareImportPresets routes them to additionalContainer. Anything else
                    // unrecognized is skipped after this warning, and the loop continues.
                    LantavoTracer.TraceWarning("Unknown filtered entry type ({0})", entry.FullName);
                }
            }
        }

        /// <summary>
        /// Checks the the resources - currently checks fonts, required for stamps.
        /// </summary>
        /// <param name="enabledContainer">The enabled container that contains entries, which depend on resources.</param>
        /// <returns></returns>
        /// <exception cref="ArgumentException">enabledContainer</exception>
        public string CheckResources(LantavoEnabledListOfEnabledListEntriesContainer enabledContainer)
        {
            if (enabledContainer == null) throw new ArgumentException("enabledContainer");

            // Only the first stamp container is checked. If none exists, CheckForMissingFonts
            // receives null and the result is an empty string, meaning nothing is missing.
            return CheckForMissingFonts(enabledContainer.Entries.FirstOrDefault(x => x.FullName == typeof(LantavoStampPreset).FullName));
        }
        
        /// <summary>
        /// Import stamp and job presets.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <param name="stampImagePath">Path to stamp images.</param>
        /// <returns></returns>
        public bool ImportPresets(string fileName, string stampImagePath)
        {
            if (fileName == null) throw new ArgumentNullException("fileName");
            if (string.IsNullOrEmpty(fileName)) throw new ArgumentException("File name is empty", "fileName");

            var enabledContainer = new LantavoEnabledListOfEnabledListEntriesContainer();
            var additionalContainer = new LantavoListOfListEntriesContainer();

            // This shortcut never calls CheckResources, so stamps with missing fonts are not
            // disabled. A caller that needs the font check has to call Prepare, CheckResources and
            // Apply itself, in that order.
            var res = PrepareImportPresets(fileName, enabledContainer, additionalContainer); 

            if (res)
            {
                // Apply runs only when preparation found at least one preset container. A file
                // that contains only images or fonts is read but has no effect.
                ApplyImportPresets(enabledContainer, additionalContainer, stampImagePath);
            }
            return res;
        }

        /// <summary>
        /// Prepares the export presets and some additional data.
        /// </summary>
        /// <param name="enabledContainer">The enabled container that is filled - channel for enabled entries.</param>
        /// <param name="additionalContainer">The additional container that is filled - channel for additional data as resources.</param>
        /// <param name="stampImagePath">Path to stamp images.</param>
        /// <returns>True if <paramref name="enabledContainer"/> contains anything.</returns>
        /// <exception cref="ArgumentNullException"></exception>
        public bool PrepareExportPresets(LantavoEnabledListOfEnabledListEntriesContainer enabledContainer, LantavoListOfListEntriesContainer additionalContainer, string stampImagePath)
        {
            if (enabledContainer == null) throw new ArgumentNullException("enabledContainer");
            if (additionalContainer == null) throw new ArgumentNullException("additionalContainer");

            // Both containers are cleared first, so reusing them across exports does not carry
            // over entries from an earlier call.
            enabledContainer.Clear();
            additionalContainer.Clear();

            LantavoEnabledListEntriesContainer container;

            // page sizes
            if (_pageSizeController != null)
            {
                // Every preset type follows the same pattern: a container typed by the preset
                // class, filled with the controller's visible entries whose TagType is Default,
                // and added to enabledContainer. Entries with other tag types are never exported.
                container = new LantavoEnabledListEntriesContainer(typeof(LantavoPageSizeHelper));
                container.Add(_pageSizeController.PageSizeHelperController.VisibleListEntries.Where(x => x.TagType == LantavoTagType.Default));
                enabledContainer.Add(container);
            }
            // print quality
            if (_printQualityPresetController != null)
            {
                container = new LantavoEnabledListEntriesContainer(typeof(LantavoPrintQualityPreset));
                container.Add(_printQualityPresetController.VisibleListEntries.Where(x => x.TagType == LantavoTagType.Default));
                enabledContainer.Add(container);
            }
            // stamps
            if (_stampPresetController != null)
            {
                container = new LantavoEnabledListEntriesContainer(typeof(LantavoStampPreset));
                container.Add(_stampPresetController.VisibleListEntries.Where(x => x.TagType == LantavoTagType.Default));
                enabledContainer.Add(container);

                // Stamp images are collected from the stamp container just built, so only images
                // used by exported Default-tagged stamps end up in the file.
                AddImages(additionalContainer, container, stampImagePath);
            }
            // scaling placement
            if (_scalingPlacementPresetController != null)
            {
                container = new LantavoEnabledListEntriesContainer(typeof(LantavoScalingPlacementPreset));
                container.Add(_scalingPlacementPresetController.VisibleListEntries.Where(x => x.TagType == LantavoTagType.Default));
                enabledContainer.Add(container);
            }
            // scan quality
            if (_scanQualityPresetController != null)
            {
                container = new LantavoEnabledListEntriesContainer(typeof(LantavoScanQualityPreset));
                container.Add(_scanQualityPresetController.VisibleListEntries.Where(x => x.TagType == LantavoTagType.Default));
                enabledContainer.Add(container);
            }
            // hpgl
            if (_hpglPresetController != null)
            {
                container = new LantavoEnabledListEntriesContainer(typeof(LantavoHpglPreset));
                container.Add(_hpglPresetController.VisibleListEntries.Where(x => x.TagType == LantavoTagType.Default));
                enabledContainer.Add(container);
            }
            // ps
            if (_psPresetController != null)
            {
                container = new LantavoEnabledListEntriesContainer(typeof(LantavoPsPreset));
                container.Add(_psPresetController.VisibleListEntries.Where(x => x.TagType == LantavoTagType.Default));
                enabledContainer.Add(container);
            }
            // folding
            if (_foldingPresetController != null)
            {
                container = new LantavoEnabledListEntriesContainer(typeof(LantavoFoldingPreset));
                container.Add(_foldingPresetController.VisibleListEntries.Where(x => x.TagType == LantavoTagType.Default));
                enabledContainer.Add(container);
            }
            // file formats
            if (_fileFormatOutputPresetController != null)
            {
                container = new LantavoEnabledListEntriesContainer(typeof(LantavoFileFormatOutputPreset));
                container.Add(_fileFormatOutputPresetController.VisibleListEntries.Where(x => x.TagType == LantavoTagType.Default));
                enabledContainer.Add(container);
            }
            // technical labels
            if (_technicalLabelPresetController != null)
            {
                container = new LantavoEnabledListEntriesContainer(typeof(LantavoTechnicalLabelPreset));
                container.Add(_technicalLabelPresetController.VisibleListEntries.Where(x => x.TagType == LantavoTagType.Default));
                enabledContainer.Add(container);
            }
            // notifications
            if (_notificationPresetController != null)
            {
                // One controller feeds three containers, filtered by the job, machine and metered
                // masks. Example: an entry whose flags include both a job bit and a metered bit
                // passes the first and third filters and is written twice.
                container = new LantavoEnabledListEntriesContainer(typeof(LantavoJobNotificationEntry));
                container.Add(_notificationPresetController.VisibleListEntries.Where(x => x.TagType == LantavoTagType.Default && ((int)x.Notifications & JOB_NOTIFICATIONS_MASK) != 0));
                enabledContainer.Add(container);
                container = new LantavoEnabledListEntriesContainer(typeof(LantavoMachineNotificationEntry));
                container.Add(_notificationPresetController.VisibleListEntries.Where(x => x.TagType == LantavoTagType.Default && ((int)x.Notifications & MACHINE_NOTIFICATIONS_MASK) != 0));
                enabledContainer.Add(container);
                container = new LantavoEnabledListEntriesContainer(typeof(LantavoMeteredNotificationEntry));
                container.Add(_notificationPresetController.VisibleListEntries.Where(x => x.TagType == LantavoTagType.Default && ((int)x.Notifications & METERED_NOTIFICATIONS_MASK) != 0));
                enabledContainer.Add(container);
            }
            // Any counts containers, not entries. Empty containers are still added above, so the
            // result is true as soon as one controller is present, even if it has no visible
            // presets.
            return enabledContainer.Entries.Any();
        }

        /// <summary>
        /// Applies prepared export preset and services containers to file.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <param name="enabledContainer">The enabled container that contains only enabled entries and is used internally.</param>
        /// <param name="additionalContainer">The additional container that contains additional data as images or fonts and has been used internally.</param>
        /// <exception cref="ArgumentNullException">fileName
        /// or
        /// enabledContainer
        /// or
        /// additionalContainer</exception>
        /// <exception cref="ArgumentException">File name is null or empty - fileName</exception>
        public void ApplyExportPresets(string fileName, LantavoEnabledListOfEnabledListEntriesContainer enabledContainer, LantavoListOfListEntriesContainer additionalContainer)
        {
            if (fileName == null) throw new ArgumentNullException("fileName");
            if (enabledContainer == null) throw new ArgumentNullException("enabledContainer");
            if (additionalContainer == null) throw new ArgumentNullException("additionalContainer");
            if (string.IsNullOrEmpty(fileName)) throw new ArgumentException("File name is null or empty", "fileName");

            // Images and fonts are appended after the presets into one container, so the file
            // holds both kinds side by side. On import they are split again by type name.
            var exportContainer = new LantavoListOfListEntriesContainer(enabledContainer);
            foreach (var entry in additionalContainer.Entries)
            {
                exportContainer.Add(entry);
            }

            // The header records the UTC creation time and only the bare file name, without its
            // directory, alongside the assembly name.
            exportContainer.Header.CreationDate = DateTime.UtcNow;
            exportContainer.Header.XmlFile.Name = Path.GetFileName(fileName);
            exportContainer.Header.ReaderModule.Name = ASSEMBLY_FULL_NAME;

            // The same known-type list is used for deserializing on import, so both directions
            // agree on the types that may appear.
            LantavoXmlManager.SerializeInto(fileName, exportContainer, _importExportKnownTypes);
        }

        /// <summary>
        /// Export stamp and job presets.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <param name="stampImagePath">Path to stamp images.</param>
        /// <returns>True if anything has been exported.</returns>
        /// <exception cref="ArgumentNullException"></exception>
        /// <exception cref="ArgumentException"></exception>
        public bool ExportPresets(string fileName, string stampImagePath)
        {
            if (fileName == null) throw new ArgumentNullException("fileName");
            if (string.IsNullOrEmpty(fileName)) throw new ArgumentException("File name is null or empty", "fileName");

            bool isAnythingEnabled;
            var containerOfPresets = new LantavoEnabledListOfEnabledListEntriesContainer();
            var containerOfServices = new LantavoListOfListEntriesContainer();

            // Preparation decides whether anything is written. When it returns false the target
            // file is not created or touched.
            isAnythingEnabled = PrepareExportPresets(containerOfPresets, containerOfServices, stampImagePath);

            if (isAnythingEnabled)
            {
                LantavoTracer.TraceInfo("Save presets to file");
                ApplyExportPresets(fileName, containerOfPresets, containerOfServices);
            }
            else
            {
                LantavoTracer.TraceInfo("No presets available -> no file is written");
            }

            return isAnythingEnabled;
        }

        private static string ResolveFilePath(string rootPathName, string subPathName)
        {
            // Both parts must be non-empty to build a path. Otherwise the result is an empty
            // string, which FileUpload treats as nothing to upload.
            if (!string.IsNullOrEmpty(rootPathName) && !string.IsNullOrEmpty(subPathName))
            {
                return Path.Combine(rootPathName, subPathName);
            }
            return string.Empty;
        }

        private void FileUpload(string filePath, LantavoInteractionCategory interactionCategory)
        {
            // The FileInfo wrapper is created only for a non-empty path. The interaction is
            // started with the category given and null for the remaining optional arguments.
            if (!string.IsNullOrEmpty(filePath))
            {
                LantavoFileInfoBasic fileInfo = new LantavoFileInfoBasic(filePath);

                // issue new interaction
                // --> when done, filetransfercontroller will take care of the file
                // --> don't use LantavoClient.AsyncMachine.FileInteractions directly - file will not be corrupt but stamp database might contain wrong image. And no extra positioning job will occur.
                _fileTransferController.InitiateFileInteraction(null,
                    interactionCategory, fileInfo, null, null);
            }
        }

        private void AddImageResource(LantavoListOfListEntriesContainer additionalContainer,
            LantavoListEntriesContainer stampContainer,
            string stampImagePath)
        {
            // The two warnings are traced independently, so a missing controller and a missing
            // path can both be logged in one call. The work below needs both.
            if (_imageEntryController == null)
            {
                LantavoTracer.TraceWarning("Stamp image controller not found.");
            }

            if (string.IsNullOrEmpty(stampImagePath))
            {
                LantavoTracer.TraceWarning("Stamp image path not set.");
            }

            if (_imageEntryController != null && !string.IsNullOrEmpty(stampImagePath))
            {
                // Only image containers from the additional data are searched. A container without
                // resources is logged and skipped, and the others are still processed.
                foreach (var entry in additionalContainer.Entries.Where(
                    x => x.FullName == typeof(LantavoImageEntry).FullName))
                {
                    if (entry.Resources == null) { LantavoTracer.TraceWarning("Stamp image resource not found."); continue; }

                    foreach (var resource in entry.Resources)
                    {
                        // get assigned stamp preset
                        if (resource.NameOfType == STAMP_PRESET_RESOURCE_IMAGE)
                        {
                            // The stamp is found by comparing the file name part of its ImagePath
                            // with the resource name, among Default-tagged entries only. Example:
                            // ImagePath "Stamps\logo.png" matches a resource named "logo.png".
                            var actualStamp = stampContainer.Entries
                            .FirstOrDefault(x => x.TagType == LantavoTagType.Default &&
                                Path.GetFileName((x as LantavoStampPreset).Setting.ImagePath) == resource.NameOfEntry) as LantavoStampPreset;
                            if (actualStamp != null)
                            {
                                string actualFileName = resource.NameOfEntry;
                                string actualNameWithoutExt = Path.GetFileNameWithoutExtension(resource.NameOfEntry);
                                string actualNameOnlyExt = Path.GetExtension(resource.NameOfEntry);
                                string actualRelativePath = Path.GetDirectoryName(actualStamp.Setting.ImagePath);

                                // provide unique image filename
                                int suffix = 1;
                                bool isUpload = true;
                                // While a visible image with the same display name exists, a
                                // numbered name is tried. Example: if "logo.png" exists, the next
                                // candidate is "logo (1).png", then "logo (2).png". The suffix
                                // starts at 1 and only grows inside the loop.
                                while (_imageEntryController.VisibleListEntries.FirstOrDefault(
                                    x => x.DisplayName == actualFileName) != null)
                                {
                                    // check for identical file content first
                                    string actualImageFilePath = ResolveFilePath(stampImagePath, actualStamp.Setting.ImagePath);
                                    // If the local file for the stamp's current path already has
                                    // exactly the bytes of the resource, no upload is needed. The
                                    // loop stops with the name reached so far.
                                    if (Enumerable.SequenceEqual(File.ReadAllBytes(actualImageFilePath), resource.Data))
                                    {
                                        isUpload = false;
                                        break;
                                    }
                                    actualFileName = string.Format(CultureInfo.InvariantCulture, "{0} ({1}){2}", actualNameWithoutExt, suffix++, actualNameOnlyExt);
                                }
                                // The stamp's path is rebuilt from its original directory and the
                                // chosen name with a backslash. Example: "Stamps" and "logo
                                // (1).png" give "Stamps\logo (1).png". This happens whether or not
                                // an upload follows.
                                actualStamp.Setting.ImagePath = string.Format(CultureInfo.InvariantCulture, "{0}\\{1}", actualRelativePath, actualFileName);

                                if (isUpload)
                                {
                                    // provide image field of stamp container
                                    string tempFilePath = Path.Combine(LantavoNewTools.GetTempPath(), actualFileName);
                                    // The resource bytes go to a temporary file named after the
                                    // unique file name, overwriting any file of that name. The
                                    // upload then picks them up from there.
                                    File.WriteAllBytes(tempFilePath, resource.Data);

                                    FileUpload(tempFilePath, LantavoInteractionCategory.StampImage);
                                }
                            }
                        }
                    }
                }
            }
        }

        private string CheckForMissingFonts(LantavoEnabledListEntriesContainer stampContainer)
        {
            var result = new StringBuilder();

            // A null stamp container or a missing font controller leaves the result empty. With no
            // font controller, stamps are therefore never disabled for missing fonts.
            if (stampContainer != null)
            {
                if (_fontEntryController != null)
                {
                    foreach (var stampEntry in stampContainer.Entries)
                    {
                        var stamp = stampEntry.ListEntry as LantavoStampPreset;

                        // Fonts match when a visible font entry's Name equals the stamp's
                        // TextFontFamily exactly.
                        var found = 
                            _fontEntryController.VisibleListEntries.FirstOrDefault(x => x.Name == stamp.Setting.TextFontFamily);

                        if (found == null)
                        {
                            if (result.Length > 0)
                                result.Append(@", ");
                            result.Append(stamp.Setting.TextFontFamily);
                            // Each stamp whose font is missing is disabled, and its family name is
                            // appended with a comma separator. Example: two stamps both using
                            // "Foo" give "Foo, Foo", and both are excluded when the import is
                            // applied.
                            stampEntry.IsEnabled = false;
                        }
                    }
                }
                else
                {
                    LantavoTracer.TraceWarning("Stamp font controller not found.");
                }
            }

            return result.ToString();
        }

        private void AddImages(LantavoListOfListEntriesContainer additionalContainer, LantavoEnabledListEntriesContainer listEntries, string stampImagePath)
        {
            if (_imageEntryController == null)
            {
                LantavoTracer.TraceWarning("Stamp image controller not found.");
            }

            if (string.IsNullOrEmpty(stampImagePath))
            {
                LantavoTracer.TraceWarning("Stamp image path not set.");
            }

            // Images are collected only when the controller, the base path and at least one stamp
            // are present. Otherwise no image container is added to additionalContainer.
            if (_imageEntryController != null && !string.IsNullOrEmpty(stampImagePath) && listEntries.Entries.Any())
            {
                var container = new LantavoListEntriesContainer(typeof(LantavoImageEntry));
                var resources = new List<LantavoBinaryEntryContainer>();

                foreach (var entry in listEntries.Entries)
                {
                    // Stamps without an image path are skipped. The path found is the key for
                    // locating the matching image entry by its RelativeFileName.
                    var imagePath = (entry.ListEntry as LantavoStampPreset)?.Setting?.ImagePath;

                    // skip invalid image path
                    if (string.IsNullOrEmpty(
                        imagePath))
                    {
                        continue;
                    }

                    // get image entry
                    var imageEntry =
                        _imageEntryController.VisibleListEntries.FirstOrDefault(x => x.RelativeFileName == imagePath) as LantavoImageEntry;

                    // skip invalid image entry
                    if (imageEntry == null || imageEntry.TagType != LantavoTagType.Default)
                    {
                        // Images that are not visible, or not Default-tagged, are left out of the
                        // export together with their bytes. File.ReadAllBytes below throws if the
                        // resolved file cannot be read, and that exception aborts the whole export
                        // preparation.
                        continue;
                    }

                    // add entry
                    container.Add(imageEntry);

                    // read image
                    var rawData = File.ReadAllBytes(ResolveFilePath(stampImagePath, imagePath));

                    // take filename from relative file name
                    var fileName = Path.GetFileName(imageEntry.RelativeFileName);

                    // create resource container
                    resources.Add(new LantavoBinaryEntryContainer(fileName, STAMP_PRESET_RESOURCE_IMAGE, rawData));
                }

                // Resources are attached only when at least one image was read. Their names are
                // bare file names, which AddImageResource later matches against stamp paths.
                if (resources.Any())
                {
                    container.Resources = resources;
                }

                // The image container is added even when it has no resources.
                additionalContainer.Add(container);
            }
        }
    }
}
