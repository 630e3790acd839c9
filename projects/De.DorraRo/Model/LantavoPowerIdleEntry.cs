namespace De.DorraRo.Model
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Globalization;
    using System.Runtime.CompilerServices;
    using System.Runtime.Serialization;

    /// <summary>
    /// After how long without activity the printer enters one power state.
    /// </summary>
    [DataContract]
    public class LantavoPowerIdleEntry : INotifyPropertyChanged
    {
        private bool _active;
        private TimeSpan _idleTime;

        public LantavoPowerIdleEntry()
        {
        }

        public LantavoPowerIdleEntry(bool active, TimeSpan idleTime)
        {
            this._active = active;
            this._idleTime = idleTime;
        }

        [DataMember]
        public bool Active
        {
            get { return this._active; }
            set { this.SetField(ref this._active, value); }
        }

        [DataMember]
        public TimeSpan IdleTime
        {
            get { return this._idleTime; }
            set { this.SetField(ref this._idleTime, value); }
        }

        /// <summary>
        /// <see cref="IdleTime"/> as text (hh:mm:ss), as the configuration file holds it.
        /// </summary>
        public string IdleTimeString
        {
            get { return this.IdleTime.ToString("c", CultureInfo.InvariantCulture); }
            set { this.IdleTime = TimeSpan.Parse(value, CultureInfo.InvariantCulture); }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return;
            field = value;
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
