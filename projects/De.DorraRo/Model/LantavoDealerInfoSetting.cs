namespace De.DorraRo.Model
{
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;
    using System.Runtime.Serialization;

    /// <summary>
    /// The dealer who looks after the system: names, phone numbers and logo for notifications and reports.
    /// </summary>
    [DataContract]
    public class LantavoDealerInfoSetting : INotifyPropertyChanged
    {
        private string _name;
        private string _customerName;
        private string _suppliesNumber;
        private string _serviceNumber;
        private byte[] _dealerLogoData;

        [DataMember]
        public string Name
        {
            get { return this._name; }
            set { this.SetField(ref this._name, value); }
        }

        [DataMember]
        public string CustomerName
        {
            get { return this._customerName; }
            set { this.SetField(ref this._customerName, value); }
        }

        /// <summary>
        /// The phone number for supplies (paper, toner).
        /// </summary>
        [DataMember]
        public string SuppliesNumber
        {
            get { return this._suppliesNumber; }
            set { this.SetField(ref this._suppliesNumber, value); }
        }

        /// <summary>
        /// The phone number for service calls (jams, errors, reports).
        /// </summary>
        [DataMember]
        public string ServiceNumber
        {
            get { return this._serviceNumber; }
            set { this.SetField(ref this._serviceNumber, value); }
        }

        /// <summary>
        /// The dealer's logo as image file data; null for none.
        /// </summary>
        [DataMember]
        public byte[] DealerLogoData
        {
            get { return this._dealerLogoData; }
            set { this.SetField(ref this._dealerLogoData, value); }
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
