namespace De.DorraRo.Model
{
    using System;
    using System.ComponentModel;
    using System.Runtime.Serialization;

    /// <summary>
    /// State of a feeder.
    /// </summary>
    [DataContract]
    public class LantavoFeederState : INotifyPropertyChanged
    {
        private LantavoFeederErrors _errors;
        private LantavoFeederWarnings _warnings;

        /// <summary>
        /// Raised when the errors or warnings change (notifications follow them).
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        [DataMember]
        public LantavoFeederErrors Errors
        {
            get { return this._errors; }
            set
            {
                if (this._errors != value)
                {
                    this._errors = value;
                    this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(this.Errors)));
                }
            }
        }

        [DataMember]
        public LantavoFeederWarnings Warnings
        {
            get { return this._warnings; }
            set
            {
                if (this._warnings != value)
                {
                    this._warnings = value;
                    this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(this.Warnings)));
                }
            }
        }

        /// <summary>
        /// How the state may be updated by the clients.
        /// </summary>
        [DataMember]
        public LantavoUpdateMode UpdateMode { get; set; }
    }
}
