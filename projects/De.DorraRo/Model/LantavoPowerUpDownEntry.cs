namespace De.DorraRo.Model
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Globalization;
    using System.Runtime.CompilerServices;
    using System.Runtime.Serialization;

    /// <summary>
    /// The power-up and power-down time of one day of the week.
    /// </summary>
    [DataContract]
    public class LantavoPowerUpDownEntry : INotifyPropertyChanged
    {
        private bool _active;
        private TimeSpan _powerUp;
        private TimeSpan _powerDown;

        [DataMember]
        public bool Active
        {
            get { return this._active; }
            set { this.SetField(ref this._active, value); }
        }

        /// <summary>
        /// The time of day the printer wakes up.
        /// </summary>
        [DataMember]
        public TimeSpan PowerUp
        {
            get { return this._powerUp; }
            set { this.SetField(ref this._powerUp, value); }
        }

        /// <summary>
        /// The time of day the printer goes to sleep.
        /// </summary>
        [DataMember]
        public TimeSpan PowerDown
        {
            get { return this._powerDown; }
            set { this.SetField(ref this._powerDown, value); }
        }

        /// <summary>
        /// <see cref="PowerUp"/> as text (hh:mm:ss), as the configuration file holds it.
        /// </summary>
        public string PowerUpString
        {
            get { return this.PowerUp.ToString("c", CultureInfo.InvariantCulture); }
            set { this.PowerUp = TimeSpan.Parse(value, CultureInfo.InvariantCulture); }
        }

        public string PowerDownString
        {
            get { return this.PowerDown.ToString("c", CultureInfo.InvariantCulture); }
            set { this.PowerDown = TimeSpan.Parse(value, CultureInfo.InvariantCulture); }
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
