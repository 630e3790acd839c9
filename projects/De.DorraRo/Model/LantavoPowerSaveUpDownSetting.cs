namespace De.DorraRo.Model
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;
    using System.Runtime.Serialization;

    /// <summary>
    /// The weekly power-up and power-down schedule of the printer.
    /// </summary>
    [DataContract]
    public class LantavoPowerSaveUpDownSetting : INotifyPropertyChanged
    {
        private bool _useMondayForAllDaysOfWeek;
        private Dictionary<DayOfWeek, LantavoPowerUpDownEntry> _powerSaveUpDownEvents;

        public LantavoPowerSaveUpDownSetting()
        {
            var events = new Dictionary<DayOfWeek, LantavoPowerUpDownEntry>();
            foreach (DayOfWeek day in Enum.GetValues(typeof(DayOfWeek)))
            {
                events.Add(day, new LantavoPowerUpDownEntry());
            }

            this.PowerSaveUpDownEvents = events;
        }

        /// <summary>
        /// When set, Monday's entry applies to every day.
        /// </summary>
        [DataMember]
        public bool UseMondayForAllDaysOfWeek
        {
            get { return this._useMondayForAllDaysOfWeek; }
            set
            {
                if (this._useMondayForAllDaysOfWeek == value)
                    return;
                this._useMondayForAllDaysOfWeek = value;
                this.OnPropertyChanged();
            }
        }

        /// <summary>
        /// One entry per day of the week; a change of an entry raises
        /// <see cref="PowerSaveUpDownChanged"/>.
        /// </summary>
        [DataMember]
        public Dictionary<DayOfWeek, LantavoPowerUpDownEntry> PowerSaveUpDownEvents
        {
            get { return this._powerSaveUpDownEvents; }
            set
            {
                if (this._powerSaveUpDownEvents != null)
                {
                    foreach (var entry in this._powerSaveUpDownEvents.Values)
                        entry.PropertyChanged -= this.Entry_PropertyChanged;
                }

                this._powerSaveUpDownEvents = value;
                this.Subscribe();
                this.OnPropertyChanged();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raised when an entry of a day changes.
        /// </summary>
        public event PropertyChangedEventHandler PowerSaveUpDownChanged;

        /// <summary>
        /// Traces the schedule.
        /// </summary>
        public void DebugWrite()
        {
            LantavoTracer.TraceDebug("UseMondayForAllDaysOfWeek: {0}", this.UseMondayForAllDaysOfWeek);
            if (this.PowerSaveUpDownEvents == null)
                return;
            foreach (var pair in this.PowerSaveUpDownEvents)
            {
                LantavoTracer.TraceDebug("{0}: active {1}, up {2}, down {3}", pair.Key, pair.Value.Active, pair.Value.PowerUpString, pair.Value.PowerDownString);
            }
        }

        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            this.Subscribe();
        }

        private void Subscribe()
        {
            if (this._powerSaveUpDownEvents == null)
                return;
            foreach (var entry in this._powerSaveUpDownEvents.Values)
            {
                entry.PropertyChanged -= this.Entry_PropertyChanged;
                entry.PropertyChanged += this.Entry_PropertyChanged;
            }
        }

        private void Entry_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            this.PowerSaveUpDownChanged?.Invoke(sender, e);
        }

        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
