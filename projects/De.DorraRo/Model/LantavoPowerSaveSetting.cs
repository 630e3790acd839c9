namespace De.DorraRo.Model
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;
    using System.Runtime.Serialization;

    /// <summary>
    /// The power save settings of the printer: which timers run, the idle times per power state
    /// and the weekly schedule.
    /// </summary>
    [DataContract]
    public class LantavoPowerSaveSetting : INotifyPropertyChanged
    {
        private LantavoPowerSaveTimerTypes _powerSaveTimerTypes;
        private bool _powerSaveColdSleepIdleTimerSuspendStateEnabled;
        private Dictionary<LantavoPrinterPowerState, LantavoPowerIdleEntry> _powerSaveIdleEvents;
        private LantavoPowerSaveUpDownSetting _powerSaveUpDownSetting;

        public LantavoPowerSaveSetting()
        {
            // The printer goes warm after 5 and cold after 30 minutes without activity.
            this._powerSaveIdleEvents = new Dictionary<LantavoPrinterPowerState, LantavoPowerIdleEntry>
            {
                { LantavoPrinterPowerState.Warm, new LantavoPowerIdleEntry(true, new TimeSpan(0, 5, 0)) },
                { LantavoPrinterPowerState.Cold, new LantavoPowerIdleEntry(true, new TimeSpan(0, 30, 0)) }
            };
            this._powerSaveUpDownSetting = new LantavoPowerSaveUpDownSetting();
        }

        [DataMember]
        public LantavoPowerSaveTimerTypes PowerSaveTimerTypes
        {
            get { return this._powerSaveTimerTypes; }
            set { this.SetField(ref this._powerSaveTimerTypes, value); }
        }

        /// <summary>
        /// Whether the controller is suspended when the idle timer reaches the cold state.
        /// </summary>
        [DataMember]
        public bool PowerSaveColdSleepIdleTimerSuspendStateEnabled
        {
            get { return this._powerSaveColdSleepIdleTimerSuspendStateEnabled; }
            set { this.SetField(ref this._powerSaveColdSleepIdleTimerSuspendStateEnabled, value); }
        }

        [DataMember]
        public Dictionary<LantavoPrinterPowerState, LantavoPowerIdleEntry> PowerSaveIdleEvents
        {
            get { return this._powerSaveIdleEvents; }
            set { this.SetField(ref this._powerSaveIdleEvents, value); }
        }

        [DataMember]
        public LantavoPowerSaveUpDownSetting PowerSaveUpDownSetting
        {
            get { return this._powerSaveUpDownSetting; }
            set { this.SetField(ref this._powerSaveUpDownSetting, value); }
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
