namespace De.DorraRo.Model
{
    using System;
    using System.ComponentModel;
    using System.Runtime.Serialization;

    /// <summary>
    /// State of a cartridge.
    /// </summary>
    [DataContract]
    public class LantavoCartridgeState : INotifyPropertyChanged
    {
        private LantavoCartridgeErrors _errors;
        private LantavoCartridgeWarnings _warnings;

        /// <summary>
        /// Raised when the errors or warnings change (notifications follow them).
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        [DataMember]
        public LantavoCartridgeErrors Errors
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
        public LantavoCartridgeWarnings Warnings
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
    }
}
