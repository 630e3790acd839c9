namespace De.DorraRo.Model
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Runtime.Serialization;

    /// <summary>
    /// Errors, warnings and activities a printer reports; notifies changes.
    /// </summary>
    [DataContract]
    public class LantavoPrinterStateBidi : INotifyPropertyChanged
    {
        private LantavoPrinterErrors _errors;

        [DataMember]
        public LantavoPrinterErrors Errors
        {
            get { return this._errors; }
            set
            {
                if (!Equals(this._errors, value))
                {
                    this._errors = value;
                    this.OnPropertyChanged("Errors");
                }
            }
        }

        private LantavoPrinterWarnings _warnings;

        [DataMember]
        public LantavoPrinterWarnings Warnings
        {
            get { return this._warnings; }
            set
            {
                if (!Equals(this._warnings, value))
                {
                    this._warnings = value;
                    this.OnPropertyChanged("Warnings");
                }
            }
        }

        private LantavoPrinterActivities _activities;

        [DataMember]
        public LantavoPrinterActivities Activities
        {
            get { return this._activities; }
            set
            {
                if (!Equals(this._activities, value))
                {
                    this._activities = value;
                    this.OnPropertyChanged("Activities");
                }
            }
        }

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises <see cref="PropertyChanged"/>.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
