using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace De.DorraRo.Model
{
    /// <summary>
    /// How the e-mails of an e-mail print preset are sent on: the custom keywords
    /// ("key=value" pairs separated by ';') that fill the placeholders of the sent e-mail.
    /// </summary>
    [DataContract]
    public class LantavoEmailPrintSetting : INotifyPropertyChanged
    {
        private string _emailSendCustomKeywords;
        private bool _eventHandlerInstalled;

        [DataMember]
        public string EmailSendCustomKeywords
        {
            get { return this._emailSendCustomKeywords; }
            set
            {
                if (this._emailSendCustomKeywords == value)
                    return;
                this._emailSendCustomKeywords = value;
                this.OnPropertyChanged();
            }
        }

        /// <summary>
        /// The custom keywords by key, built by <see cref="UpdateEmailSendCustomKeywordDictionary"/>.
        /// </summary>
        [IgnoreDataMember]
        public IDictionary<string, string> EmailSendCustomKeywordDictionary { get; private set; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Builds the keyword dictionary from <see cref="EmailSendCustomKeywords"/>; entries without '=' or key are skipped.
        /// </summary>
        public void UpdateEmailSendCustomKeywordDictionary()
        {
            var dictionary = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var pair in (this.EmailSendCustomKeywords ?? string.Empty).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var index = pair.IndexOf('=');
                if (index > 0)
                    dictionary[pair.Substring(0, index).Trim()] = pair.Substring(index + 1).Trim();
            }
            this.EmailSendCustomKeywordDictionary = dictionary;
        }

        /// <summary>
        /// Keeps the keyword dictionary up to date when the keywords change (installed once).
        /// </summary>
        public void InstallEmailSendCustomKeywordEventHandler()
        {
            if (this._eventHandlerInstalled)
                return;
            this._eventHandlerInstalled = true;
            this.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == nameof(this.EmailSendCustomKeywords))
                    this.UpdateEmailSendCustomKeywordDictionary();
            };
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
