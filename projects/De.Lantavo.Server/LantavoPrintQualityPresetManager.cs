/*
 * Builds the built-in print quality presets and applies four colour-management switches from
 * application settings. InitSystemList reads those settings, falling back to the constants below
 * when a read fails. It then adds three system presets, CAD (id 1), Graphics (id 2) and Photo (id
 * 3), which share the same ICC setup and differ in display name, icon and print mode tag.
 * FinalizeInitialization, which runs after the base finalization, revisits the presets whose
 * colour space is Custom: it moves them to Auto when an input profile id is negative, and it
 * stamps the four configured switches onto all of them. The field initializers equal the
 * constants, so code that reads the fields before InitSystemList sees the defaults.
 */
namespace De.Lantavo.Server
{
    using System;
    using System.Configuration;
    using System.Linq;
    using System.Threading;

    using De.DorraRo;
    using De.DorraRo.Model;

    using Ninject;

    public class LantavoPrintQualityPresetManager : LantavoPresetManager<LantavoPrintQualityPreset>
    {
        /// <summary>
        /// These are the defaults used when a setting is absent or cannot be read: fast color off,
        /// CMM disabled for device CMYK, X3 profile off, overprint on.
        /// </summary>
        private const bool USE_FAST_COLOR = false;

        private const bool DISABLE_CMM_FOR_DEVICE_CMYK = true;

        private const bool USE_X3_PROFILE = false;

        private const bool ENABLE_OVERPRINT = true;

        /// <summary>
        /// Of these print mode tag ids, the system presets below use LINEART_QUALITY (CAD),
        /// LINEARTPHOTO_QUALITY (Graphics) and PHOTO_NORMAL (Photo).
        /// </summary>
        private const int LINEART_TECH_PRINTMODETAGID = 1;
        private const int LINEART_NORMAL_PRINTMODETAGID = 2;
        private const int LINEART_QUALITY_PRINTMODETAGID = 3;

        private const int LINEARTPHOTO_DRAFT_PRINTMODETAGID = 4;
        private const int LINEARTPHOTO_TECH_PRINTMODETAGID = 7;
        private const int LINEARTPHOTO_NORMAL_PRINTMODETAGID = 5;
        private const int LINEARTPHOTO_QUALITY_PRINTMODETAGID = 6;

        private const int PHOTO_NORMAL_PRINTMODETAGID = 8;
        private const int PHOTO_QUALITY_PRINTMODETAGID = 9;

        // ID for the copy Print QualityPreset
        public const int PrintQualityPresetIdForCopy = 4;

        /// <summary>
        /// These fields hold the effective switch values. InitSystemList sets them, and both preset
        /// creation and FinalizeInitialization read them.
        /// </summary>
        private bool _useFastColor;
        private bool _useX3Profile;
        private bool _disableCmmForDeviceCmyk = DISABLE_CMM_FOR_DEVICE_CMYK;
        private bool _enableOverprint = ENABLE_OVERPRINT;

        [Inject]
        public LantavoPrintQualityPresetManager(ILantavoSessionManager sessionManager, ILantavoSettingManager settingManager)
            : base(LantavoChanges.PrintQualityPresetChanged, "print_quality_presets.xml", sessionManager, settingManager, true, (ReaderWriterLockSlim)null, true) {
        }

        protected override void InitSystemList()
        {
            // SystemUserList must be created before the system presets are added. If it is null,
            // this throws instead of adding.
            if (SystemUserList == null)
            {
                throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat("{0} not yet created", "SystemUserList"));
            }

            var reader = new AppSettingsReader();

            // Each setting has its own try block, so one bad value does not stop the others from
            // being read. For example, an unreadable "UseFastColor" is traced and falls back to
            // false, while "EnableOverprint" is still read normally.
            try
            {
                _useFastColor = reader.ReadNonEnumValue("UseFastColor", USE_FAST_COLOR);
            }
            catch (Exception e)
            {
                LantavoTracer.TraceException(e);
                _useFastColor = USE_FAST_COLOR;
            }

            try
            {
                _disableCmmForDeviceCmyk = reader.ReadNonEnumValue("DisableCmmForDeviceCmyk", DISABLE_CMM_FOR_DEVICE_CMYK);
            }
            catch (Exception e)
            {
                LantavoTracer.TraceException(e);
                _disableCmmForDeviceCmyk = DISABLE_CMM_FOR_DEVICE_CMYK;
            }

            try
            {
                _useX3Profile = reader.ReadNonEnumValue("UseX3Profile", USE_X3_PROFILE);
            }
            catch (Exception e)
            {
                LantavoTracer.TraceException(e);
                _useX3Profile = USE_X3_PROFILE;
            }

            try
            {
                _enableOverprint = reader.ReadNonEnumValue("EnableOverprint", ENABLE_OVERPRINT);
            }
            catch (Exception e)
            {
                LantavoTracer.TraceException(e);
                _enableOverprint = ENABLE_OVERPRINT;
            }

            // The CAD preset is a fixed active system entry with id 1. Its display name is
            // localized through the key given, with "CAD" as the fallback text.
            var presetCad = new LantavoPrintQualityPreset()
            {
                Id = 1,
                IsActive = true,
                TagType = LantavoTagType.System,
                IconKey = LantavoPrintQualityPresetIconKey.Cad
            }.SetLocalizedDisplayName("PrintQualityPreset_Cad_Name", "CAD");

            // The colour space is Rgb, not Custom, so FinalizeInitialization's conversion loop
            // skips this preset. Its switches come only from the assignments below.
            presetCad.ColorManagementColorSpace = LantavoColorManagementColorSpace.Rgb;

            presetCad.IccSetting.RenderingIntent = LantavoRenderingIntent.Perceptual;
            presetCad.IccSetting.RgbInputProfileId = 1;
            presetCad.IccSetting.CmykInputProfileId = 7;
            presetCad.IccSetting.CmykUseEmbeddedProfile = true;
            presetCad.IccSetting.RgbUseEmbeddedProfile = true;
            presetCad.IccSetting.DisableColorManagementForDeviceCmyk = _disableCmmForDeviceCmyk;
            presetCad.IccSetting.UseFastColor = _useFastColor;
            presetCad.IccSetting.UseX3Profile = _useX3Profile;
            presetCad.IccSetting.EnableOverprint = _enableOverprint;
            presetCad.PrintModeTagId = LINEART_QUALITY_PRINTMODETAGID;

            // Adding through SystemUserList applies that list's own add behaviour; for an active
            // list, a known id keeps the flag and order stored there.
            SystemUserList.AddListEntry(presetCad);

            // The Graphics preset, id 2, has the same ICC setup as CAD and differs only in name
            // and print mode tag.
            var presetGraphics = new LantavoPrintQualityPreset()
            {
                Id = 2,
                IsActive = true,
                TagType = LantavoTagType.System,
                IconKey = LantavoPrintQualityPresetIconKey.Cad
            }.SetLocalizedDisplayName("PrintQualityPreset_Graphics_Name", "Graphics");

            presetGraphics.ColorManagementColorSpace = LantavoColorManagementColorSpace.Rgb;

            presetGraphics.IccSetting.RenderingIntent = LantavoRenderingIntent.Perceptual;
            presetGraphics.IccSetting.RgbInputProfileId = 1;
            presetGraphics.IccSetting.CmykInputProfileId = 7;
            presetGraphics.IccSetting.CmykUseEmbeddedProfile = true;
            presetGraphics.IccSetting.RgbUseEmbeddedProfile = true;
            presetGraphics.IccSetting.DisableColorManagementForDeviceCmyk = _disableCmmForDeviceCmyk;
            presetGraphics.IccSetting.UseFastColor = _useFastColor;
            presetGraphics.IccSetting.UseX3Profile = _useX3Profile;
            presetGraphics.IccSetting.EnableOverprint = _enableOverprint;
            presetGraphics.PrintModeTagId = LINEARTPHOTO_QUALITY_PRINTMODETAGID;

            SystemUserList.AddListEntry(presetGraphics);

            // The Photo preset, id 3, uses the Photo icon and the normal photo print mode.
            var presetPhoto = new LantavoPrintQualityPreset()
            {
                Id = 3,
                IsActive = true,
                TagType = LantavoTagType.System,
                IconKey = LantavoPrintQualityPresetIconKey.Photo
            }.SetLocalizedDisplayName("PrintQualityPreset_Photo_Name", "Photo");

            presetPhoto.ColorManagementColorSpace = LantavoColorManagementColorSpace.Rgb;

            presetPhoto.IccSetting.RenderingIntent = LantavoRenderingIntent.Perceptual;
            presetPhoto.IccSetting.RgbInputProfileId = 1;
            presetPhoto.IccSetting.CmykInputProfileId = 7;
            presetPhoto.IccSetting.CmykUseEmbeddedProfile = true;
            presetPhoto.IccSetting.RgbUseEmbeddedProfile = true;
            presetPhoto.IccSetting.DisableColorManagementForDeviceCmyk = _disableCmmForDeviceCmyk;
            presetPhoto.IccSetting.UseFastColor = _useFastColor;
            presetPhoto.IccSetting.UseX3Profile = _useX3Profile;
            presetPhoto.IccSetting.EnableOverprint = _enableOverprint;
            presetPhoto.PrintModeTagId = PHOTO_NORMAL_PRINTMODETAGID;

            SystemUserList.AddListEntry(presetPhoto);
        }

        /// <summary>
        /// The base finalization runs first. The loop then works on whatever InnerList holds at
        /// that point, and changes entry properties only, not the collection, so filtering while
        /// iterating is allowed.
        /// </summary>
        protected override void FinalizeInitialization()
        {
            base.FinalizeInitialization();

            // Convert XML files, that contain old values -> ignore values 'CmykInputProfile' and 'RgbInputProfile' and set new color space
            foreach (var entry in SystemUserList.InnerList.Where(ps => ps.ColorManagementColorSpace == LantavoColorManagementColorSpace.Custom))
            {
                // If either input profile id is negative, the preset moves to Auto. Example:
                // CmykInputProfileId -1 and RgbInputProfileId 1 give Auto. Both ids at 0 or higher
                // keep the preset Custom.
                if (entry.IccSetting.CmykInputProfileId < 0 || entry.IccSetting.RgbInputProfileId < 0)
                {
                    LantavoTracer.TraceWarning("{1} '{2}': new ColorSpace {0} (old ColorSpace {3}, CmykInputProfileId {4}, RgbInputProfileId {5})", LantavoColorManagementColorSpace.Auto, entry.GetType().Name, entry.DisplayName, entry.ColorManagementColorSpace, entry.IccSetting.CmykInputProfileId, entry.IccSetting.RgbInputProfileId);

                    entry.ColorManagementColorSpace = LantavoColorManagementColorSpace.Auto;
                }

                // The configured switches overwrite any values loaded for these Custom presets,
                // whether or not the colour space was converted above.
                entry.IccSetting.DisableColorManagementForDeviceCmyk = _disableCmmForDeviceCmyk;
                entry.IccSetting.EnableOverprint = _enableOverprint;

                entry.IccSetting.UseFastColor = _useFastColor;
                entry.IccSetting.UseX3Profile = _useX3Profile;
            }
        }
    }
}
