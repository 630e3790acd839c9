/*
 * Manages email print presets on top of the job-retrieval preset manager and adds no fixed entries
 * of its own. After base initialization finishes, each preset in the inherited list has its custom
 * keyword dictionary rebuilt and then its keyword event handler installed.
 */
namespace De.Lantavo.Server
{
    using System;
    using System.Linq.Expressions;

    using De.DorraRo;
    using De.DorraRo.Model;

    public class LantavoEmailPrintPresetManager : LantavoJobRetrievalPresetManager<LantavoEmailPrintPreset>, ILantavoEmailPrintPresetProvider
    {
        #region ctors
        [Ninject.Inject]
        public LantavoEmailPrintPresetManager(ILantavoSessionManager sessionManager, ILantavoSettingManager settingManager,
            ILantavoUserAccountingManager userAccountingManager)
            : base(LantavoChanges.EmailPrintPresetChanged, "email_print_presets.xml", sessionManager, settingManager, userAccountingManager)
        {
        }
        #endregion

        /// <summary>
        /// Only checks that the inherited list exists; nothing is added to it here.
        /// </summary>
        protected override void InitSystemList()
        {
            if (this.SystemUserList == null)
            {
                throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat("{0} not yet created", "SystemUserList"));
            }
        }

        protected override void FinalizeInitialization() {
            base.FinalizeInitialization();
            foreach (var p in this.SystemUserList.InnerList) {
                p.Setting.UpdateEmailSendCustomKeywordDictionary();
                p.Setting.InstallEmailSendCustomKeywordEventHandler();
            }
        }

    }
}
