using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Threading;
using System.Xml.Serialization;

namespace De.DorraRo.Model
{
    /// <summary>
    /// Base of every preset list entry: identity, visibility, activation and ordering shared by
    /// the system and user lists.
    /// </summary>
    [DataContract]
    public abstract class LantavoListEntry : ILantavoListEntry, ILantavoLocalizedDisplayName
    {
        #region Comparers

        /// <summary>
        /// Compares list entries by their id only.
        /// </summary>
        public static readonly IEqualityComparer<ILantavoListEntry> IdComparer = new LantavoListEntryIdComparer();

        /// <summary>
        /// Orders list entries by <see cref="Order"/>, then by id.
        /// </summary>
        public static readonly IComparer<ILantavoListEntry> SortComparer = new LantavoListEntrySortComparer();

        private sealed class LantavoListEntryIdComparer : IEqualityComparer<ILantavoListEntry>
        {
            public bool Equals(ILantavoListEntry x, ILantavoListEntry y)
            {
                if (ReferenceEquals(x, y))
                    return true;
                return x != null && y != null && x.Id == y.Id;
            }

            public int GetHashCode(ILantavoListEntry obj)
            {
                return obj == null ? 0 : obj.Id.GetHashCode();
            }
        }

        private sealed class LantavoListEntrySortComparer : IComparer<ILantavoListEntry>
        {
            public int Compare(ILantavoListEntry x, ILantavoListEntry y)
            {
                if (ReferenceEquals(x, y))
                    return 0;
                if (x == null)
                    return -1;
                if (y == null)
                    return 1;
                int result = x.Order.CompareTo(y.Order);
                return result != 0 ? result : x.Id.CompareTo(y.Id);
            }
        }

        #endregion Comparers

        #region Fields

        private int _id;
        private int _baseIndex;
        private string _displayName;
        private string _localizationKey;
        private string _description;
        private bool _isActive;
        private bool _isVisible = true;
        private bool _isPrivate;
        private int _order;
        private string _userSid;
        private LantavoTagType _tagType;

        #endregion Fields

        #region Properties

        [DataMember]
        public int Id
        {
            get { return this._id; }
            set { this.SetField(ref this._id, value); }
        }

        [DataMember]
        public int BaseIndex
        {
            get { return this._baseIndex; }
            set { this.SetField(ref this._baseIndex, value); }
        }

        [DataMember]
        public string DisplayName
        {
            get { return this._displayName; }
            set { this.SetField(ref this._displayName, value); }
        }

        /// <summary>
        /// The resource key of the localized display name of a system entry.
        /// </summary>
        [DataMember]
        public string LocalizationKey
        {
            get { return this._localizationKey; }
            set { this.SetField(ref this._localizationKey, value); }
        }

        [DataMember]
        public string Description
        {
            get { return this._description; }
            set { this.SetField(ref this._description, value); }
        }

        [DataMember]
        public bool IsActive
        {
            get { return this._isActive; }
            set { this.SetField(ref this._isActive, value); }
        }

        [DataMember]
        public bool IsVisible
        {
            get { return this._isVisible; }
            set { this.SetField(ref this._isVisible, value); }
        }

        [DataMember]
        public bool IsPrivate
        {
            get { return this._isPrivate; }
            set { this.SetField(ref this._isPrivate, value); }
        }

        [DataMember]
        public int Order
        {
            get { return this._order; }
            set { this.SetField(ref this._order, value); }
        }

        [DataMember]
        public string UserSid
        {
            get { return this._userSid; }
            set { this.SetField(ref this._userSid, value); }
        }

        [DataMember]
        public LantavoTagType TagType
        {
            get { return this._tagType; }
            set { this.SetField(ref this._tagType, value); }
        }

        /// <summary>
        /// System entries (and the mailboxes the server presets, tagged <see cref="LantavoTagType.Preset"/>) go into
        /// the system file of their list, all others into the user file.
        /// </summary>
        [XmlIgnore]
        public LantavoClassificationType Classification
        {
            get { return this.TagType == LantavoTagType.System || this.TagType == LantavoTagType.Preset ? LantavoClassificationType.System : LantavoClassificationType.User; }
        }

        [XmlIgnore]
        [IgnoreDataMember]
        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public ReaderWriterLockSlim ReaderWriterLock { get; set; }

        #endregion Properties

        #region Methods

        public bool IsPublicVisibleActive()
        {
            return this.IsVisible && this.IsActive && !this.IsPrivate;
        }

        /// <summary>
        /// True when the other entry has the same id and tag type.
        /// </summary>
        public bool IsSameIdAndTagType(ILantavoListEntry other)
        {
            return other != null && this.Id == other.Id && this.TagType == other.TagType;
        }

        /// <summary>
        /// Copies the list entry fields; derived entries copy their own content on top.
        /// </summary>
        public virtual void CopyContentFrom(ILantavoListEntry other)
        {
            if (other == null)
                throw new ArgumentNullException(nameof(other));
            this.Id = other.Id;
            this.BaseIndex = other.BaseIndex;
            this.DisplayName = other.DisplayName;
            this.IsActive = other.IsActive;
            this.IsVisible = other.IsVisible;
            this.IsPrivate = other.IsPrivate;
            this.Order = other.Order;
            this.UserSid = other.UserSid;
            this.TagType = other.TagType;
            var otherEntry = other as LantavoListEntry;
            if (otherEntry != null)
            {
                this.LocalizationKey = otherEntry.LocalizationKey;
                this.Description = otherEntry.Description;
            }
        }

        #endregion Methods

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Sets the field and raises PropertyChanged when the value changes.
        /// </summary>
        protected bool SetField<TValue>(ref TValue field, TValue value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<TValue>.Default.Equals(field, value))
                return false;
            field = value;
            this.OnPropertyChanged(propertyName);
            return true;
        }

        #endregion INotifyPropertyChanged
    }
}
