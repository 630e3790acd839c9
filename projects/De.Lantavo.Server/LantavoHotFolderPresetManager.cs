/*
 * Manages hot-folder job-retrieval presets, stored in "hotfolder_presets.xml" and announced with
 * HotFolderPresetChanged. No built-in system presets are added.
 */
namespace De.Lantavo.Server
{
    using System;

    using De.DorraRo;
    using De.DorraRo.Model;

    using Ninject;

    public class LantavoHotFolderPresetManager : LantavoJobRetrievalPresetManager<LantavoHotFolderPreset>, ILantavoHotFolderPresetProvider
    {
        [Inject]
        public LantavoHotFolderPresetManager(
            ILantavoSessionManager sessionManager,
            ILantavoSettingManager settingManager,
            ILantavoUserAccountingManager userAccountingManager)
            : base(LantavoChanges.HotFolderPresetChanged, "hotfolder_presets.xml", sessionManager, settingManager, userAccountingManager)
        {
        }

        /// <summary>
        /// The system user list must already exist, but it is left empty. A null list throws
        /// InvalidOperationException.
        /// </summary>
        protected override void InitSystemList()
        {
            if (SystemUserList == null)
            {
                throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat("{0} not yet created", "SystemUserList"));
            }
        }
    }
}
