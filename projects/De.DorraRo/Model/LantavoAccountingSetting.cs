namespace De.DorraRo.Model
{
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Runtime.Serialization;

    /// <summary>
    /// The accounting of a job: the user it is accounted to and the values of the accounting fields.
    /// </summary>
    [DataContract]
    public class LantavoAccountingSetting : INotifyPropertyChanged
    {
        private bool _valid = true;

        public event PropertyChangedEventHandler PropertyChanged;

        [DataMember]
        public long Id { get; set; }

        [DataMember]
        public string UserSid { get; set; }

        [DataMember]
        public List<LantavoAccountingValue> AccountingValues { get; set; } = new List<LantavoAccountingValue>();

        /// <summary>
        /// Gets or sets the providers; the accounting validation provider decides <see cref="Valid"/>.
        /// </summary>
        [IgnoreDataMember]
        public ILantavoProviders Providers { get; set; }

        /// <summary>
        /// Gets whether every accounting field of the validation provider has an allowed value
        /// (true without a provider).
        /// </summary>
        [IgnoreDataMember]
        public bool Valid
        {
            get { return this._valid; }
            private set
            {
                if (this._valid != value)
                {
                    this._valid = value;
                    this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(this.Valid)));
                }
            }
        }

        /// <summary>
        /// Checks the values again, e.g. after the accounting fields have changed.
        /// </summary>
        public void Refresh()
        {
            var validation = this.Providers?.AccountingValidationProvider;
            this.Valid = validation == null || validation.Tags.All(tag =>
                validation.AccountingValueValid(this.AccountingValues.FirstOrDefault(x => x.TagId == tag.Id)?.Value, tag.Id));
        }

        /// <summary>
        /// Takes over user and values of <paramref name="other"/> (values are copied).
        /// </summary>
        public void CopyContentFrom(LantavoAccountingSetting other)
        {
            this.UserSid = other.UserSid;
            this.AccountingValues = other.AccountingValues.Select(x => new LantavoAccountingValue { TagId = x.TagId, Value = x.Value }).ToList();
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(null));
            this.Refresh();
        }

        /// <summary>
        /// Removes user and values.
        /// </summary>
        public void ClearContent()
        {
            this.UserSid = null;
            this.AccountingValues.Clear();
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(null));
            this.Refresh();
        }
    }
}
