namespace De.DorraRo.Model
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Runtime.Serialization;

    /// <summary>
    /// State of the bidirectional connection to a printer; notifies changes.
    /// </summary>
    [DataContract]
    public class LantavoBidiStateInfo : INotifyPropertyChanged
    {
        private LantavoBidiState _state;

        [DataMember]
        public LantavoBidiState State
        {
            get { return this._state; }
            set
            {
                if (!Equals(this._state, value))
                {
                    this._state = value;
                    this.OnPropertyChanged("State");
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
