namespace De.DorraRo
{
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;
    using System.Runtime.Serialization;

    /// <summary>
    /// The licence data of the server: the key code entered and whether it licenses the server. A new
    /// instance says "not licensed".
    /// </summary>
    [DataContract]
    public class LantavoKeyCodeData : INotifyPropertyChanged
    {
        private string _keyCode = string.Empty;
        private bool _isLicensed;

        [DataMember]
        public string KeyCode
        {
            get { return this._keyCode; }
            set { this.SetField(ref this._keyCode, value); }
        }

        /// <summary>
        /// Whether the key code licenses the server; false unless the licence source confirmed it.
        /// </summary>
        [DataMember]
        public bool IsLicensed
        {
            get { return this._isLicensed; }
            set { this.SetField(ref this._isLicensed, value); }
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
