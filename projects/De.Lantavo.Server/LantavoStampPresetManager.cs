/*
 * Manages stamp presets on top of LantavoPresetManager, supplying three built-in system presets
 * and a fixed list of nine placeholders. The constructor hands the base the change kind and
 * "stamp_presets.xml" with the user file enabled, then builds the placeholder list and stores the
 * image preset manager. InitSystemList fills SystemUserList with the three presets, each taking
 * shared layout defaults and an image path and size looked up through the image preset manager.
 * FinalizeInitialization later hides user-tagged presets whose image file is missing. Reading the
 * placeholders and resolving image paths both run under the base's ReaderWriterLock, which every
 * placeholder is also given.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Ninject;

using De.DorraRo;
using De.DorraRo.Model;

using System.Collections.ObjectModel;

namespace De.Lantavo.Server
{
    /// <summary>
    /// Serves as both the stamp preset manager and the stamp preset provider; the image preset
    /// manager supplies image sizes and path resolution.
    /// </summary>
    public class LantavoStampPresetManager : LantavoPresetManager<LantavoStampPreset>, ILantavoStampPresetManager, ILantavoStampPresetProvider
    {
        /// <summary>
        /// Takes the read lock only while the wrapper is created; AsReadOnly wraps _placeholders
        /// without copying it, so callers see the same nine entries and cannot add or remove any.
        /// </summary>
        public ReadOnlyCollection<LantavoPlaceholder> Placeholders
        {
            get
            {
                ReaderWriterLock.EnterReadLock();
                try
                {
                    return _placeholders.AsReadOnly();
                }
                finally
                {
                    ReaderWriterLock.ExitReadLock();
                }
            }
        }

        /// <summary>
        /// Filled once by InitPlaceholderList during construction and not changed afterwards in
        /// this class.
        /// </summary>
        private readonly List<LantavoPlaceholder> _placeholders = new List<LantavoPlaceholder>();
        private readonly ILantavoImagePresetManager _imagePresetManager;

        #region Constructors

        /// <summary>
        /// Ninject uses this constructor to inject the session, setting and image preset managers.
        /// </summary>
        [Inject]
        public LantavoStampPresetManager
        (
            ILantavoSessionManager sessionManager,
            ILantavoSettingManager settingManager,
            ILantavoImagePresetManager imagePresetManager
        )
            : base(
                LantavoChanges.StampPreset,
                "stamp_presets.xml",
                sessionManager,
                settingManager,
                true,
                readerWriterLock: null,
                userFileEnabled: true
                )
        {
            // InitPlaceholderList needs only the base's ReaderWriterLock and _placeholders, not
            // the image preset manager, so it can run before that field is set.
            InitPlaceholderList();

            // A null image preset manager is rejected here because CreateSystemStampPreset and
            // ResolveImagePath call it without checking.
            _imagePresetManager = imagePresetManager ?? throw new ArgumentNullException(nameof(imagePresetManager));
        }

        /// <summary>
        /// The text font color of each system preset is built from three components at
        /// INITIAL_COLOR_VALUE (0) and a fourth at FIXED_ALPHA_VALUE (255).
        /// </summary>
        private const short INITIAL_COLOR_VALUE = 0;
        private const short FIXED_ALPHA_VALUE = 255;

        #endregion // Constructors

        #region InitSystemList

        /// <summary>
        /// Requires SystemUserList to exist before it runs and throws InvalidOperationException
        /// otherwise; the built-in presets get the fixed ids 1, 2 and 3.
        /// </summary>
        protected override void InitSystemList()
        {
            if (SystemUserList == null)
            {
                throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat("{0} not yet created", nameof(SystemUserList)));
            }
  
            // "No Stamp" has no text and no image name: its null text becomes an empty string, and
            // its null image name is looked up as an empty string.
            SystemUserList.AddListEntry(CreateSystemStampPreset(1, "StampPreset_NoStamp_Name", "No Stamp", LantavoStampPresetIconKey.NoStamp, null, null));
            SystemUserList.AddListEntry(CreateSystemStampPreset(2, "StampPreset_Confidential_Name", "Confidential", LantavoStampPresetIconKey.Text, "Confidential", "Confidential.tif"));
            SystemUserList.AddListEntry(CreateSystemStampPreset(3, "StampPreset_Demo_Name", "Demo", LantavoStampPresetIconKey.Text, "Demo", "Demo.tif"));
        }

        #endregion // InitSystemList

        #region FinalizeInitialization

        protected override void FinalizeInitialization()
        {
            // The base runs first, so the lists are complete before the image check below.
            base.FinalizeInitialization();
            string imageFilePath;
            // Only visible, user-tagged presets with a non-empty image path are checked; presets
            // already hidden or without an image are skipped.
            foreach (var systemPreset in SystemUserList.InnerList.Where(x => x.TagType == LantavoTagType.User && x.IsVisible && !String.IsNullOrEmpty(x.Setting.ImagePath)))
            {
                // The stored path is relative, so it is resolved through the image preset manager
                // before File.Exists is called.
                imageFilePath = ResolveImagePath(systemPreset.Setting.ImagePath);
                try
                {
                    if (!File.Exists(imageFilePath))
                    {
                        // A missing image hides the preset rather than removing it, so it stays in
                        // the list.
                        systemPreset.IsVisible = false;
                        LantavoTracer.TraceInfo("Removing stamp {0} because image {1} not found", systemPreset.DisplayName, systemPreset.Setting.ImagePath);
                    }
                }
                catch (Exception ex)
                {
                    // A failure while checking one preset is traced and the loop moves on to the
                    // next one, so a single bad path does not stop initialization.
                    LantavoTracer.TraceException(ex);
                }
            }
        }

        #endregion // FinalizeInitialization

        #region CreateSystemStampPreset

        /// <summary>
        /// Builds a system-tagged, active preset with shared layout defaults; only the id, name,
        /// icon, text and image vary between the three presets.
        /// </summary>
        private LantavoStampPreset CreateSystemStampPreset(int id, string localizationKey, string displayName, LantavoStampPresetIconKey iconKey, string textContent, string imageFileName)
        {
            var stampPreset = new LantavoStampPreset
            {
                Id = id,
                IconKey = iconKey,
                TagType = LantavoTagType.System,
                IsActive = true
            };
            // The preset returned by SetLocalizedDisplayName replaces the local one, so the
            // settings below are applied to that instance.
            stampPreset = stampPreset.SetLocalizedDisplayName(localizationKey, displayName);
            stampPreset.Setting.Border = new LantavoMillimeterBorder(0);
            stampPreset.Setting.Anchor = LantavoAnchorPage.TopLeft;
            // All system presets share these defaults: a 45 degree angle, an underlay merge, text
            // at 20.0 height with no family set, and half opacity.
            stampPreset.Setting.Angle = 45.0;
            stampPreset.Setting.MergingMethod = LantavoStampMergingMethod.Underlay;
            stampPreset.Setting.TextImagePlacement = LantavoTextImagePlacement.TextLeft;
            stampPreset.Setting.TextImageHorizontalSpacing = 2.0;
            stampPreset.Setting.ScaleWithImage = false;
            stampPreset.Setting.ScalePositionWithImage = false;
            stampPreset.Setting.TextContent = textContent ?? String.Empty;
            stampPreset.Setting.TextFontColor = new LantavoColorQuad(INITIAL_COLOR_VALUE, INITIAL_COLOR_VALUE, INITIAL_COLOR_VALUE, FIXED_ALPHA_VALUE);
            stampPreset.Setting.TextFontFamily = String.Empty;
            stampPreset.Setting.TextFontHeight = 20.0;
            stampPreset.Setting.TextFontIsBold = false;
            stampPreset.Setting.TextFontIsItalic = false;
            stampPreset.Setting.TextFontIsUnderline = false;
            stampPreset.Setting.Opacity = 0.5;

            // When the lookup fails, the out values are reset, so the preset ends up with an empty
            // image path and a 0 x 0 size instead of whatever the call left there.
            if (!_imagePresetManager.GetSystemImageInfo(imageFileName ?? String.Empty, out double imageWidthMillimeters, out double imageHeightMillimeters, out string fallBackFileName))
            {
                fallBackFileName = String.Empty;
                imageWidthMillimeters = 0;
                imageHeightMillimeters = 0;
            }
            // The path stored is the file name the lookup returns, which need not equal the name
            // passed in.
            stampPreset.Setting.ImagePath = fallBackFileName;
            stampPreset.Setting.ImageWidth = imageWidthMillimeters;
            stampPreset.Setting.ImageHeight = imageHeightMillimeters;
            return stampPreset;
        }

        #endregion // CreateSystemStampPreset

        #region InitPlaceholderList

        /// <summary>
        /// Each placeholder takes the next id from the counter, so the nine entries get ids 1
        /// through 9 in the order they are added.
        /// </summary>
        private void InitPlaceholderList()
        {
            int id = 1;

            LantavoPlaceholder placeholder;

            placeholder = new LantavoPlaceholder
            {
                Id = id++,
                DisplayName = DorraRoResource.CommonPlaceholder_CurrentDate_Name,
                Description = DorraRoResource.CommonPlaceholder_CurrentDate_Description,
                LocalizationKey = "Placeholder_CurrentDate_Tooltip"
            };

            // Every placeholder is given the manager's own ReaderWriterLock, so placeholders and
            // manager are synchronized on one lock.
            placeholder.ReaderWriterLock = ReaderWriterLock;
            AddPlaceholder(placeholder);
            placeholder = new LantavoPlaceholder
            {
                Id = id++,
                DisplayName = DorraRoResource.CommonPlaceholder_CurrentTime_Name,
                Description = DorraRoResource.CommonPlaceholder_CurrentTime_Description,
                LocalizationKey = "Placeholder_CurrentTime_Tooltip"
            };
            placeholder.ReaderWriterLock = ReaderWriterLock;
            AddPlaceholder(placeholder);
            placeholder = new LantavoPlaceholder
            {
                Id = id++,
                DisplayName = DorraRoResource.StampPlaceholder_PageNumber_Name,
                Description = DorraRoResource.StampPlaceholder_PageNumber_Description,
                LocalizationKey = "Placeholder_PageNumber_Tooltip"
            };
            placeholder.ReaderWriterLock = ReaderWriterLock;
            AddPlaceholder(placeholder);
            placeholder = new LantavoPlaceholder
            {
                Id = id++,
                DisplayName = DorraRoResource.StampPlaceholder_SourcePageNumber_Name,
                Description = DorraRoResource.StampPlaceholder_SourcePageNumber_Description,
                LocalizationKey = "Placeholder_SourcePageNumber_Tooltip"
            };
            placeholder.ReaderWriterLock = ReaderWriterLock;
            AddPlaceholder(placeholder);
            placeholder = new LantavoPlaceholder
            {
                Id = id++,
                DisplayName = DorraRoResource.StampPlaceholder_FileName_Name,
                Description = DorraRoResource.StampPlaceholder_FileName_Description,
                LocalizationKey = "Placeholder_FileName_Tooltip"
            };
            placeholder.ReaderWriterLock = ReaderWriterLock;
            AddPlaceholder(placeholder);
            placeholder = new LantavoPlaceholder
            {
                Id = id++,
                DisplayName = DorraRoResource.CommonPlaceholder_AccountingTagOne_Name,
                Description = DorraRoResource.CommonPlaceholder_AccountingTagOne_Description,
                LocalizationKey = "Placeholder_AccountingTagOne_Tooltip"
            };
            placeholder.ReaderWriterLock = ReaderWriterLock;
            AddPlaceholder(placeholder);
            placeholder = new LantavoPlaceholder
            {
                Id = id++,
                DisplayName = DorraRoResource.CommonPlaceholder_JobUser_Name,
                Description = DorraRoResource.CommonPlaceholder_JobUser_Description,
                LocalizationKey = "Placeholder_UserName_Tooltip"
            };
            placeholder.ReaderWriterLock = ReaderWriterLock;
            AddPlaceholder(placeholder);
            placeholder = new LantavoPlaceholder
            {
                Id = id++,
                DisplayName = DorraRoResource.CommonPlaceholder_AccountingTagTwo_Name,
                Description = DorraRoResource.CommonPlaceholder_AccountingTagTwo_Description,
                LocalizationKey = "Placeholder_AccountingTagTwo_Tooltip"
            };
            placeholder.ReaderWriterLock = ReaderWriterLock;
            AddPlaceholder(placeholder);
            placeholder = new LantavoPlaceholder
            {
                Id = id++,
                DisplayName = DorraRoResource.CommonPlaceholder_PrinterName_Name,
                Description = DorraRoResource.CommonPlaceholder_PrinterName_Description,
                LocalizationKey = "Placeholder_PrinterName_Tooltip"
            };
            placeholder.ReaderWriterLock = ReaderWriterLock;
            AddPlaceholder(placeholder);
        }

        #endregion // InitPlaceholderList

        #region AddPlaceholder

        /// <summary>
        /// Adds without a lock or a duplicate check, relying on being called only from
        /// InitPlaceholderList during construction.
        /// </summary>
        private void AddPlaceholder(LantavoPlaceholder placeholder)
        {
            _placeholders.Add(placeholder);
        }

        #endregion // AddPlaceholder

        #region ResolveImagePath

        /// <summary>
        /// Delegates to the image preset manager while holding the read lock;
        /// FinalizeInitialization uses it to turn stored relative paths into file paths.
        /// </summary>
        public string ResolveImagePath(string imageSubpathName)
        {
            ReaderWriterLock.EnterReadLock();
            try
            {
                return _imagePresetManager.ResolveImagePath(imageSubpathName);
            }
            finally
            {
                ReaderWriterLock.ExitReadLock();
            }
        }

        #endregion // ResolveImagePath
    }
}
