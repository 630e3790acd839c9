/*
 * Periodically queries the version string of a configured server host and writes online state,
 * version and connectability into the shared connection setting. A timer built in the constructor
 * runs CheckConnection at updateInterval once Start is called. Ticks that cannot enter the block
 * guard skip the query.
 */
using System;
using De.DorraRo;
using De.Lantavo.BroadcastSearch;

namespace De.Lantavo.Client.Common.Helpers
{
    public class LantavoClientConnectionWatcher
    {
        private readonly LantavoClientConnectionSetting _connectionSetting;
        private readonly string _programVersion;
        private readonly TimeSpan _updateInterval;
        private readonly LantavoBlockGuard _blockGuard = new LantavoBlockGuard();
        private readonly LantavoTimer _updateTimer;

        public LantavoClientConnectionWatcher(LantavoClientConnectionSetting connectionSetting, string programVersion, TimeSpan updateInterval)
        {
            _connectionSetting = connectionSetting ?? throw new ArgumentNullException(nameof(connectionSetting));
            // A null program version is allowed; it turns off the version comparison and is only
            // traced.
            _programVersion = programVersion;
            _updateInterval = updateInterval;
            _updateTimer = new LantavoTimer($"ConnectionWatcher_{_connectionSetting.DisplayName}", 0, (int) _updateInterval.TotalMilliseconds, false,
                                        LantavoTaskExtensions.CreateCompletedTaskFunction(CheckConnection).ExtendByCancellationToken());
            if (_programVersion == null)
            {
                LantavoTracer.TraceInfo("{0}: Software-version not specified.", _updateTimer.Name);
            }
        }

        public void Start()
        {
            // Start and Stop check IsRunning first, so repeated calls have no effect.
            if (!_updateTimer.IsRunning)
            {
                _updateTimer.Start();
            }
        }

        public void Stop()
        {
            if (_updateTimer.IsRunning)
            {
                _updateTimer.Stop();
            }
        }

        private void CheckConnection()
        {
            using (var block = _blockGuard.EnterBlock())
            {
                if (block.Successful)
                {
                    var softwareVersion = LantavoSnmpHelper.GetHostVersion(_connectionSetting.ServerHost);
                    // A blank answer counts as no answer, so the server is reported offline with
                    // an empty version.
                    if (string.IsNullOrWhiteSpace(softwareVersion))
                    {
                        softwareVersion = null;
                    }

                    _connectionSetting.SoftwareVersion = softwareVersion ?? String.Empty;
                    _connectionSetting.ServerIsOnline = softwareVersion != null;
                    // Connectable is false only when both versions are known and differ. Example:
                    // host 2.1 with program 2.0 gives false; an offline host or a null program
                    // version gives true.
                    _connectionSetting.ServerIsConnectable = softwareVersion != null && _programVersion != null ? String.Equals(softwareVersion, _programVersion) : true;
                }
            }
        }
    }
}
