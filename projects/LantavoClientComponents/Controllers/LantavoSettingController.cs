namespace De.Lantavo.Client.Common.Controllers
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Threading.Tasks;
    using De.DorraRo;
    using De.DorraRo.Model;

    /// <summary>
    /// Keeps the system setting and the licence data of the server; both are read again when the server reports a
    /// change of its system setting.
    /// </summary>
    public class LantavoSettingController : LantavoController, ILantavoSettingController
    {
        #region Fields

        /// <summary>
        /// The name of the <see cref="Setting"/> property.
        /// </summary>
        public const string SettingPropertyName = "Setting";

        private LantavoSystemSetting _setting = new LantavoSystemSetting();

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="LantavoSettingController"/> class.
        /// </summary>
        public LantavoSettingController(ILantavoCommunicationContext communicationContext, ILantavoChangesManager changesManager, ILantavoConnectionController connectionController)
            : base(communicationContext, changesManager, connectionController)
        {
            var executor = new LantavoTaskExecutionHelper("SettingController-UpdateSetting").SetWorker(this.UpdateSettingAsync);
            this.FinalizeConstructor(null, new ChangeDictionary { { LantavoChanges.SystemSetting, executor } });
        }

        #endregion

        #region Public members

        /// <inheritdoc />
        public LantavoSystemSetting Setting
        {
            get { return this._setting; }
            private set
            {
                if (this._setting != value)
                {
                    this._setting = value;
                    this.OnPropertyChanged(SettingPropertyName);
                }
            }
        }

        /// <inheritdoc />
        public LantavoKeyCodeData KeyCodeData { get; } = new LantavoKeyCodeData();

        /// <summary>
        /// The items whose path does not end with one of the excluded extensions (given with or without the dot, any case).
        /// </summary>
        /// <param name="excludedExtensions">The excluded extensions.</param>
        /// <param name="items">The items.</param>
        /// <param name="getPath">Gives the path of an item.</param>
        /// <param name="keepExcluded">true: give the excluded items instead.</param>
        public static IEnumerable<T> FilterAccordingFileExclusions<T>(IEnumerable<string> excludedExtensions, IEnumerable<T> items, Func<T, string> getPath, bool keepExcluded)
        {
            var excluded = new HashSet<string>((excludedExtensions ?? Enumerable.Empty<string>()).Where(x => !string.IsNullOrWhiteSpace(x)).Select(x => x.Trim().TrimStart('.')),
                                               StringComparer.OrdinalIgnoreCase);
            return items.Where(x => excluded.Contains(Path.GetExtension(getPath(x) ?? string.Empty).TrimStart('.')) == keepExcluded);
        }

        #endregion

        #region Non-public members

        private async Task UpdateSettingAsync()
        {
            if (!this.ConnectionController.IsLoggedOn)
            {
                return;
            }

            var setting = await this.CommunicationContext.ExecuteAsync(service => service.ServiceGetServerSetting(), "service.ServiceGetServerSetting()", nameof(this.UpdateSettingAsync)).ConfigureAwait(false);
            var keyCodeData = await this.CommunicationContext.ExecuteAsync(service => service.ServiceGetLicenseData(), "service.ServiceGetLicenseData()", nameof(this.UpdateSettingAsync)).ConfigureAwait(false);
            if (setting != null)
            {
                this.Setting = setting;
            }
            if (keyCodeData != null)
            {
                this.KeyCodeData.KeyCode = keyCodeData.KeyCode;
                this.KeyCodeData.IsLicensed = keyCodeData.IsLicensed;
            }
        }

        #endregion
    }
}
