namespace De.Lantavo.Client.Common.Controllers
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Threading.Tasks;
    using De.DorraRo;
    using De.DorraRo.Model;

    /// <summary>
    /// Connects the client to the server and logs it on and off.
    /// </summary>
    public interface ILantavoConnectionController : INotifyPropertyChanged, IDisposable
    {
        event EventHandler<LantavoLogOnSuccessfulEventArgs> LogOnSuccessful;

        event EventHandler<EventArgs> LogOnFailed;

        event EventHandler<EventArgs> LogOffSuccessful;

        event EventHandler<EventArgs> LogOffFailed;

        event EventHandler<EventArgs> ConnectionFaulted;

        event EventHandler<EventArgs> ServerShutdownPending;

        long ConnectionAttemptCounter { get; }

        Guid ClientId { get; }

        LantavoClientTypes ClientType { get; }

        LantavoServerType ServerType { get; }

        ILantavoClientConnectionSettingReadOnly ConnectionSetting { get; }

        bool IsLoggedOn { get; }

        Tuple<string, object[]> ServerStatusTextTuple { get; }

        LantavoProgramVersionInfo ProgramVersion { get; }

        void IncrementInitializationCounter();

        void DecrementInitializationCounter();

        void BeginLogOn();

        void BeginLogOff();

        IEnumerable<LantavoClaim> LogOn();

        void LogOff();

        void RegisterPreviewLogOffCallback(Func<Task> callbackPreviewLogOff);

        void StartReconnectTimer();
    }
}
