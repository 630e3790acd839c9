namespace De.Lantavo.Server
{
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;
    using System.Runtime.Serialization;

    /// <summary>
    /// The server settings that change while the server runs; the server keeps them in its server setting
    /// file and saves them on every change.
    /// </summary>
    [DataContract]
    public class LantavoServerSettingDynamic : INotifyPropertyChanged
    {
        private string _keyCode = string.Empty;
        private bool _isJobManagerPaused;
        private bool _cleanPendingQueueAtStartup;

        /// <summary>
        /// The licence key code that was entered.
        /// </summary>
        [DataMember]
        public string KeyCode
        {
            get { return this._keyCode; }
            set { this.SetField(ref this._keyCode, value); }
        }

        /// <summary>
        /// Whether the processing of pending jobs is paused; it stays paused over a restart.
        /// </summary>
        [DataMember]
        public bool IsJobManagerPaused
        {
            get { return this._isJobManagerPaused; }
            set { this.SetField(ref this._isJobManagerPaused, value); }
        }

        /// <summary>
        /// Whether the pending jobs are removed when the server starts.
        /// </summary>
        [DataMember]
        public bool CleanPendingQueueAtStartup
        {
            get { return this._cleanPendingQueueAtStartup; }
            set { this.SetField(ref this._cleanPendingQueueAtStartup, value); }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Takes the values of <paramref name="other"/> over.
        /// </summary>
        public void Merge(LantavoServerSettingDynamic other)
        {
            if (other == null)
            {
                return;
            }

            this.KeyCode = other.KeyCode ?? this.KeyCode;
            this.IsJobManagerPaused = other.IsJobManagerPaused;
            this.CleanPendingQueueAtStartup = other.CleanPendingQueueAtStartup;
        }

        private void SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return;
            field = value;
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
