/*
 * Extends the generic preset manager so that presets of users the accounting manager no longer
 * lists are switched off, but only while secured print is enforced. Initialize runs the check once
 * after base initialization. It then reruns the check under the write lock whenever the accounting
 * manager raises SettingChanged.
 */
using System;
using System.Linq;
using De.DorraRo;
using De.DorraRo.Model;

namespace De.Lantavo.Server
{
    public abstract class LantavoJobRetrievalPresetManager<T> : LantavoPresetManager<T> where T : ILantavoListEntry
    {
        private ILantavoUserAccountingManager _userAccountingManager;

        protected LantavoJobRetrievalPresetManager(LantavoChanges changes, String listFileName, ILantavoSessionManager sessionManager, ILantavoSettingManager settingManager, ILantavoUserAccountingManager userAccountingManager)
            : base(changes, listFileName, sessionManager, settingManager, false, null, true)
        {
            if (userAccountingManager == null)
            {
                throw new ArgumentNullException("userAccountingManager");
            }

            this._userAccountingManager = userAccountingManager;
        }

        [LantavoTraceEntryExit]
        public override void Initialize(Boolean doCheckList)
        {
            base.Initialize(doCheckList);
            this._userAccountingManager.SettingChanged += this.UserAccountingManager_SettingChanged;
            this.CheckPresetActivation();
        }

        /// <summary>
        /// Exceptions are traced and not rethrown, so a failing check does not propagate into the
        /// accounting manager's event raise.
        /// </summary>
        private void UserAccountingManager_SettingChanged(Object sender, EventArgs e)
        {
            try
            {
                this.ReaderWriterLock.EnterWriteLock();
                try
                {
                    this.CheckPresetActivation();
                }
                finally
                {
                    this.ReaderWriterLock.ExitWriteLock();
                }
            }
            catch (Exception exception)
            {
                LantavoTracer.TraceException(exception);
            }
        }

        /// <summary>
        /// Deactivates visible, active presets whose UserSid is missing from GetUsers(null) and
        /// saves each through AddUpdatePresetInternal. Returns true when at least one preset
        /// changed, and false whenever secured print is not enforced.
        /// </summary>
        protected override Boolean CheckPresetActivation()
        {
            var listChanged = false;

            if (this._userAccountingManager.EnforceSecuredPrint)
            {
                var validUserSids = this._userAccountingManager.GetUsers(null).Select(x => x.Sid).ToList();
                var invalidUserPresets = this.SystemUserList.InnerList.Where(x => x.IsVisible && x.IsActive && !validUserSids.Contains(x.UserSid))
                    .ToList();
                if (invalidUserPresets.Any())
                {
                    foreach (var preset in invalidUserPresets)
                    {
                        preset.IsActive = false;
                        this.AddUpdatePresetInternal(preset);
                    }
                    listChanged = true;
                }
            }

            return listChanged;
        }
    }
}
