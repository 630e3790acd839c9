namespace De.Lantavo.Client.Common.Controllers
{
    using System;
    using De.DorraRo;
    using De.DorraRo.Model;

    /// <summary>
    /// Holds the client setting, saves it to its file and keeps the connection setting used for working offline in
    /// the offline server's data.
    /// </summary>
    /// <typeparam name="T">The client setting.</typeparam>
    public class LantavoClientSettingController<T> : ILantavoClientSettingController<T>
        where T : LantavoClientSetting
    {
        private readonly ILantavoClientOfflineServerManager _offlineServerManager;

        /// <summary>
        /// Initializes a new instance of the <see cref="LantavoClientSettingController{T}"/> class.
        /// </summary>
        /// <param name="clientSetting">The client setting.</param>
        /// <param name="offlineServerManager">The offline server; null if the client has none.</param>
        public LantavoClientSettingController(T clientSetting, ILantavoClientOfflineServerManager offlineServerManager)
        {
            if (clientSetting == null) throw new ArgumentNullException(nameof(clientSetting));

            this.ClientSetting = clientSetting;
            this._offlineServerManager = offlineServerManager;
            this.ConnectionSettingForWorkingOffline = offlineServerManager?.ReadConnectionSettingForWorkingOffline();
            this.MaximumReconnectIterationNumberBeforeWorkingOffline = offlineServerManager == null ? -1 : 3;
        }

        /// <inheritdoc />
        public T ClientSetting { get; }

        /// <inheritdoc />
        public LantavoServerType ServerType
        {
            get
            {
                var connectionSetting = this.ClientSetting.ActiveConnectionSetting;
                return (connectionSetting != null && connectionSetting.WorkingOffline) ? LantavoServerType.Offline : LantavoServerType.Online;
            }
        }

        /// <inheritdoc />
        public ILantavoClientConnectionSettingReadOnly ConnectionSettingForWorkingOffline { get; private set; }

        /// <inheritdoc />
        public long MaximumReconnectIterationNumberBeforeWorkingOffline { get; set; }

        /// <inheritdoc />
        public void BackupClientSetting()
        {
            if (LantavoClientSetting.SettingFilePath == null)
            {
                LantavoTracer.TraceWarning("The client setting has no file to be saved to.");
                return;
            }

            LantavoClientSetting.SaveToFile(this.ClientSetting, LantavoClientSetting.SettingFilePath);
        }

        /// <inheritdoc />
        public void UpdateConnectionSettingForWorkingOffline(ILantavoClientConnectionSettingReadOnly connectionSetting)
        {
            if (connectionSetting == null || connectionSetting.WorkingOffline)
            {
                return;
            }

            this.ConnectionSettingForWorkingOffline = connectionSetting;
            this._offlineServerManager?.WriteConnectionSettingForWorkingOffline(connectionSetting);
        }
    }
}
