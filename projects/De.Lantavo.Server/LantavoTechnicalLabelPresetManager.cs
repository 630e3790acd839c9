/*
 * Defines the two built-in technical label presets stored in "technical_label_presets.xml",
 * announced with TechnicalLabelPresetChanged. Id 1 shows no label fields and id 2 shows all of
 * them. Both are placed at the top with UseLabel set. CreateSystemPreset builds each preset, and
 * InitSystemList adds them to SystemUserList, which must already exist.
 */
namespace De.Lantavo.Server
{
    using System;
    using System.Threading;

    using De.DorraRo;
    using De.DorraRo.Model;

    using Ninject;

    public class LantavoTechnicalLabelPresetManager : LantavoPresetManager<LantavoTechnicalLabelPreset>
    {
        [Inject]
        public LantavoTechnicalLabelPresetManager(ILantavoSessionManager sessionManager, ILantavoSettingManager settingManager)
            : base(LantavoChanges.TechnicalLabelPresetChanged, "technical_label_presets.xml", sessionManager, settingManager, true, (ReaderWriterLockSlim)null, true)
        {
        }

        /// <summary>
        /// If SystemUserList is null, this throws InvalidOperationException before any preset is
        /// added.
        /// </summary>
        protected override void InitSystemList()
        {
            if (SystemUserList == null)
            {
                throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat("{0} not yet created", "SystemUserList"));
            }

            // The first argument is the preset id; the localization key and fallback text set its
            // display name.
            var preset = CreateSystemPreset(1, "TechnicalLabelPreset_NoneLabel_Name", "No Technical Label", LantavoTechnicalLabelPresetIconKey.None, LantavoTechnicalLabelFields.None, LantavoLabelPosition.Top);

            SystemUserList.AddListEntry(preset);

            preset = CreateSystemPreset(2, "TechnicalLabelPreset_AllLabel_Name", "Full Technical Label", LantavoTechnicalLabelPresetIconKey.All, LantavoTechnicalLabelFields.All, LantavoLabelPosition.Top);

            SystemUserList.AddListEntry(preset);
        }

        /// <summary>
        /// This adds nothing to the base finalization.
        /// </summary>
        protected override void FinalizeInitialization()
        {
            base.FinalizeInitialization();
        }

        /// <summary>
        /// Every preset built here is an active system entry with UseLabel true. That includes the
        /// preset whose fields are None, so for it the flag alone does not mean fields are printed.
        /// </summary>
        private static LantavoTechnicalLabelPreset CreateSystemPreset(int id, string localizationKey, string displayName, LantavoTechnicalLabelPresetIconKey iconKey, LantavoTechnicalLabelFields labelFields, LantavoLabelPosition labelPosition)
        { 
            var preset = new LantavoTechnicalLabelPreset
            {
                Id = id,
                IconKey = iconKey,
                TagType = LantavoTagType.System,
                IsActive = true
            }.SetLocalizedDisplayName(localizationKey, displayName);

            preset.Setting.LabelFields = labelFields;
            preset.Setting.Position = labelPosition;
            preset.Setting.UseLabel = true;

            return preset;
        }
    }
}
