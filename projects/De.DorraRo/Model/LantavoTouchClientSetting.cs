namespace De.DorraRo.Model
{
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;
    using System.Runtime.Serialization;

    /// <summary>
    /// Settings of the touch panel client.
    /// </summary>
    [DataContract]
    public class LantavoTouchClientSetting : INotifyPropertyChanged
    {
        private string _defaultLanguage;

        /// <summary>
        /// The culture name of the panel's language, e.g. "en-US"; it is also the server's culture.
        /// </summary>
        [DataMember]
        public string DefaultLanguage
        {
            get { return this._defaultLanguage; }
            set { this.SetField(ref this._defaultLanguage, value); }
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
