using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using De.DorraRo;

namespace De.Lantavo.Server
{
    /// <summary>
    /// Implements <see cref="LantavoUserAccountingManagerData"/>.
    /// </summary>
    [DataContract]
    public class LantavoUserAccountingManagerData
    {
        #region Property Names

        /// <summary>
        /// The name of the <see cref="IsAnonymousUsageAllowed"/> property.
        /// </summary>
        public const string IsAnonymousUsageAllowedPropertyName = "IsAnonymousUsageAllowed";

        /// <summary>
        /// The name of the <see cref="EnforceSecuredPrint"/> property.
        /// </summary>
        public const string EnforceSecuredPrintPropertyName = "EnforceSecuredPrint";

        /// <summary>
        /// The name of the <see cref="ClearAccountingAfterSubmitPrint"/> property.
        /// </summary>
        public const string ClearAccountingAfterSubmitPrintPropertyName = "ClearAccountingAfterSubmitPrint";

        /// <summary>
        /// The name of the <see cref="ClearAccountingAfterSubmitCopy"/> property.
        /// </summary>
        public const string ClearAccountingAfterSubmitCopyPropertyName = "ClearAccountingAfterSubmitCopy";

        /// <summary>
        /// The name of the <see cref="ClearAccountingAfterSubmitScan"/> property.
        /// </summary>
        public const string ClearAccountingAfterSubmitScanPropertyName = "ClearAccountingAfterSubmitScan";

        #endregion Property Names

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="LantavoUserAccountingManagerData"/> class.
        /// </summary>
        public LantavoUserAccountingManagerData()
        {
            // Set the default values
            this.IsAnonymousUsageAllowed = true;
            // Secured print starts off and anonymous use starts on; MergeSetting turns anonymous
            // use off whenever secured print is on, so these two defaults must never both be true
            // together.
            this.EnforceSecuredPrint = false;
            this.ClearAccountingAfterSubmitPrint = false;
            this.ClearAccountingAfterSubmitCopy = false;
            this.ClearAccountingAfterSubmitScan = false;
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Gets a value indicating whether anonymous job submission is allowed.
        /// </summary>
        [DataMember]
        public Boolean IsAnonymousUsageAllowed { get; set; }

        /// <summary>
        /// Gets a value indicating whether enforce secured print is enabled.
        /// </summary>
        [DataMember]
        public Boolean EnforceSecuredPrint { get; set; }

        /// <summary>
        /// Gets a value indicating whether clear accounting is enabled.
        /// </summary>
        [DataMember(Name = "ClearAccountingAfterSubmit")]
        public bool ClearAccountingAfterSubmitPrint { get; set; }

        /// <summary>
        /// Gets a value indicating whether clear accounting is enabled for copy jobs.
        /// </summary>
        [DataMember]
        public bool ClearAccountingAfterSubmitCopy { get; set; }

        /// <summary>
        /// Gets a value indicating whether clear accounting is enabled for scan jobs.
        /// </summary>
        [DataMember]
        public bool ClearAccountingAfterSubmitScan { get; set; }

        /// <summary>
        /// Gets the domain setting.
        /// </summary>
        /// <value>The domain setting.</value>
        [DataMember(Name = "DomainSetting", IsRequired = false)]
        public LantavoDomainSetting DomainSetting { get; private set; } = new LantavoDomainSetting();

        /// <summary>
        /// Gets the field restrictions.
        /// </summary>
        /// <value>The field restrictions.</value>
        [DataMember(Name = "FieldRestrictions")]
        public LantavoAccountingFieldRestrictionDictionary FieldRestrictions
        {
            // The setter is private, so the dictionary instance is kept for the object's lifetime
            // and Merge and MergeSetting change its contents in place rather than swapping in a
            // new one.
            get;
            private set;
        } = new LantavoAccountingFieldRestrictionDictionary();

        #endregion Properties

        #region Methods

        /// <summary>
        /// Merges the specified other.
        /// </summary>
        /// <param name="other">The other.</param>
        /// <exception cref="System.ArgumentNullException"><paramref name="other"/> is <c>null</c>.</exception>
        public void Merge(LantavoUserAccountingManagerData other)
        {
            // Merge copies every value without exception, unlike MergeSetting, which only applies
            // the values that are present.
            if (other == null)
            {
                throw new ArgumentNullException("other");
            }

            // The copied flags are not normalized here; if other has both EnforceSecuredPrint and
            // IsAnonymousUsageAllowed true, this instance will keep both.
            this.IsAnonymousUsageAllowed = other.IsAnonymousUsageAllowed;
            this.EnforceSecuredPrint = other.EnforceSecuredPrint;
            this.ClearAccountingAfterSubmitPrint = other.ClearAccountingAfterSubmitPrint;
            this.ClearAccountingAfterSubmitCopy = other.ClearAccountingAfterSubmitCopy;
            this.ClearAccountingAfterSubmitScan = other.ClearAccountingAfterSubmitScan;
            // Clearing first makes this a full replacement, so a restriction missing from other is
            // removed here as well. Example: {1,2} merged with {2,3} leaves {2,3}.
            this.FieldRestrictions.Clear();
            foreach (var item in other.FieldRestrictions)
            {
                this.FieldRestrictions.Add(item.Key, item.Value);
            }

            // The domain setting is merged by its own method instead of having its reference
            // replaced, so the instance created at construction stays in place.
            this.DomainSetting.MergeOrInitialize(other.DomainSetting);
        }

        /// <summary>
        /// Merges the accounting setting.
        /// </summary>
        /// <param name="setting">The setting.</param>
        /// <exception cref="System.ArgumentNullException"><paramref name="setting"/> is <c>null</c>.</exception>
        public void MergeSetting(LantavoUserAccountingSetting setting)
        {
            // Callers of this overload have no need for the change flags, so they are thrown away.
            Boolean anySettingChanged, domainSettingChanged;
            this.MergeSetting(setting, out anySettingChanged, out domainSettingChanged);
        }

        /// <summary>
        /// Merges the setting.
        /// </summary>
        /// <param name="setting">The setting.</param>
        /// <param name="anySettingChanged">if set to <c>true</c> any setting changed.</param>
        /// <param name="domainSettingChanged">if set to <c>true</c> domain configuration changed.</param>
        /// <exception cref="System.ArgumentNullException"><paramref name="setting"/> is <c>null</c>.</exception>
        public void MergeSetting(LantavoUserAccountingSetting setting, out Boolean anySettingChanged, out Boolean domainSettingChanged)
        {
            // A null member of setting means "leave unchanged"; only members with a value get
            // applied and compared.
            if (setting == null)
            {
                throw new ArgumentNullException("setting");
            }

            // Each flag starts false and is ORed once per applied value, so one real change keeps
            // it true until the method returns.
            anySettingChanged = false;
            domainSettingChanged = false;

            // Set the values
            if (setting.EnforceSecuredPrint != null)
            {
                anySettingChanged |= this.EnforceSecuredPrint != setting.EnforceSecuredPrint.Value;
                this.EnforceSecuredPrint = setting.EnforceSecuredPrint.Value;
            }

            // This runs before the normalization below so the final pair is checked. Example:
            // incoming secured print true together with anonymous true ends with anonymous false
            // and anySettingChanged true.
            if (setting.IsAnonymousUsageAllowed != null)
            {
                anySettingChanged |= this.IsAnonymousUsageAllowed != setting.IsAnonymousUsageAllowed.Value;
                this.IsAnonymousUsageAllowed = setting.IsAnonymousUsageAllowed.Value;
            }

            // Normalize
            if (this.EnforceSecuredPrint && this.IsAnonymousUsageAllowed)
            {
                // Verify change occurred
                anySettingChanged = true;
                // Turn off anonymous usage
                this.IsAnonymousUsageAllowed = false;
            }

            // The three clear-accounting flags stand alone and are applied after the normalization
            // because they do not affect it.
            if (setting.ClearAccountingAfterSubmitPrint != null)
            {
                anySettingChanged |= this.ClearAccountingAfterSubmitPrint != setting.ClearAccountingAfterSubmitPrint.Value;
                this.ClearAccountingAfterSubmitPrint = setting.ClearAccountingAfterSubmitPrint.Value;
            }

            if (setting.ClearAccountingAfterSubmitCopy != null)
            {
                anySettingChanged |= this.ClearAccountingAfterSubmitCopy != setting.ClearAccountingAfterSubmitCopy.Value;
                this.ClearAccountingAfterSubmitCopy = setting.ClearAccountingAfterSubmitCopy.Value;
            }

            if (setting.ClearAccountingAfterSubmitScan != null)
            {
                anySettingChanged |= this.ClearAccountingAfterSubmitScan != setting.ClearAccountingAfterSubmitScan.Value;
                this.ClearAccountingAfterSubmitScan = setting.ClearAccountingAfterSubmitScan.Value;
            }

            // Domain values only raise domainSettingChanged; it carries over into
            // anySettingChanged once all of them have been applied.
            if (setting.DomainServerPollingInterval != null)
            {
                // Verify change occurred
                domainSettingChanged |= this.DomainSetting.ServerPollingInterval != setting.DomainServerPollingInterval.Value;
                // Set value
                this.DomainSetting.ServerPollingInterval = setting.DomainServerPollingInterval.Value;
            }

            // String values are compared with the string != operator, which compares by value, so
            // assigning the same text again is not counted as a change.
            if (setting.DomainServerName != null)
            {
                // Verify change occurred
                domainSettingChanged |= this.DomainSetting.ServerName != setting.DomainServerName;
                // Set value
                this.DomainSetting.ServerName = setting.DomainServerName;
            }

            if (setting.DomainContainer != null)
            {
                // Verify change occurred
                domainSettingChanged |= this.DomainSetting.Container != setting.DomainContainer;
                // Set value
                this.DomainSetting.Container = setting.DomainContainer;
            }

            if (setting.DomainAllowAuthenticateByCard != null)
            {
                // Verify change occurred
                domainSettingChanged |= this.DomainSetting.AllowAuthenticateByCard != setting.DomainAllowAuthenticateByCard.Value;
                // Set value
                this.DomainSetting.AllowAuthenticateByCard = setting.DomainAllowAuthenticateByCard.Value;
            }

            if (setting.DomainUserName != null)
            {
                // Verify change occurred
                domainSettingChanged |= this.DomainSetting.UserName != setting.DomainUserName;
                // Set value
                this.DomainSetting.UserName = setting.DomainUserName;
            }

            // The four password parts are compared and stored one by one, so a partial update may
            // change only some of them.
            if (setting.DomainPasswordEncrypted != null)
            {
                // Verify change occurred
                domainSettingChanged |= this.DomainSetting.PasswordEncrypted != setting.DomainPasswordEncrypted;
                // Set encrypted password value
                this.DomainSetting.PasswordEncrypted = setting.DomainPasswordEncrypted;
            }

            if (setting.DomainPasswordSalt != null)
            {
                // Verify change occurred
                domainSettingChanged |= this.DomainSetting.PasswordSalt != setting.DomainPasswordSalt;
                // Set password salt
                this.DomainSetting.PasswordSalt = setting.DomainPasswordSalt;
            }

            if (setting.DomainPasswordNonce != null)
            {
                // Verify change occurred
                domainSettingChanged |= this.DomainSetting.PasswordNonce != setting.DomainPasswordNonce;
                // Set password nonce
                this.DomainSetting.PasswordNonce = setting.DomainPasswordNonce;
            }

            if (setting.DomainPasswordPublicKey != null)
            {
                // Verify change occurred
                domainSettingChanged |= this.DomainSetting.PasswordPublicKey != setting.DomainPasswordPublicKey;
                // Set public key 
                this.DomainSetting.PasswordPublicKey = setting.DomainPasswordPublicKey;
            }

            // A dictionary is applied only when present and marked valid; the merge method's
            // return value decides if it counts as a change.
            if (setting.DomainGroupToRoleDictionary != null && 
                setting.DomainGroupToRoleDictionaryIsValid &&
                this.DomainSetting.MergeGroupToRoleDictionary(setting.DomainGroupToRoleDictionary))
            {
                // Verify change occurred
                domainSettingChanged = true;
            }

            if (setting.DomainAttributeToPropertyDictionary != null &&
                setting.DomainAttributeToPropertyDictionaryIsValid &&
                this.DomainSetting.MergeAttributeToPropertyDictionary(setting.DomainAttributeToPropertyDictionary))
            {
                // Verify change occurred
                domainSettingChanged = true;
            }

            // OnObjectChanged fires once after all domain values are applied, never once per
            // field, and only when a domain value actually changed.
            if (domainSettingChanged)
            {
                this.DomainSetting.OnObjectChanged();
                anySettingChanged = true;
            }

            // Restrictions are added or overwritten by key but never removed here, unlike Merge,
            // which replaces the whole set. A missing key or a changed value counts as a change.
            foreach (var item in setting.FieldRestriction)
            {
                // Verify change occurred
                anySettingChanged |= !this.FieldRestrictions.Keys.Contains(item.Key) ||
                                    this.FieldRestrictions[item.Key] != item.Value;

                // The indexer adds missing keys and overwrites existing ones, so this never throws
                // on a duplicate key.
                this.FieldRestrictions[item.Key] = item.Value;
            }
        }

        /// <summary>
        /// Makes the setting.
        /// </summary>
        /// <param name="inludePassword">if set to <c>true</c> include password.</param>
        public LantavoUserAccountingSetting MakeSetting(Boolean inludePassword)
        {
            // Create new setting
            var setting = new LantavoUserAccountingSetting();

            // Set the values
            setting.EnforceSecuredPrint = this.EnforceSecuredPrint;
            // Every non-password value is always set, so a setting from here applies each of them
            // again when merged back with MergeSetting.
            setting.IsAnonymousUsageAllowed = this.IsAnonymousUsageAllowed;
            setting.ClearAccountingAfterSubmitPrint = this.ClearAccountingAfterSubmitPrint;
            setting.ClearAccountingAfterSubmitCopy = this.ClearAccountingAfterSubmitCopy;
            setting.ClearAccountingAfterSubmitScan = this.ClearAccountingAfterSubmitScan;
            setting.DomainServerPollingInterval = this.DomainSetting.ServerPollingInterval;
            setting.DomainServerName = this.DomainSetting.ServerName;
            setting.DomainContainer = this.DomainSetting.Container;
            setting.DomainAllowAuthenticateByCard = this.DomainSetting.AllowAuthenticateByCard;
            setting.DomainUserName = this.DomainSetting.UserName;
            // Without the password, the four password members stay at their default, which
            // MergeSetting skips when they are null, so merging this setting back keeps the stored
            // password.
            if (inludePassword)
            {
                setting.DomainPasswordEncrypted = this.DomainSetting.PasswordEncrypted;
                setting.DomainPasswordSalt = this.DomainSetting.PasswordSalt;
                setting.DomainPasswordNonce = this.DomainSetting.PasswordNonce;
                setting.DomainPasswordPublicKey = this.DomainSetting.PasswordPublicKey;
            }

            // The valid flags are set true even for empty dictionaries so MergeSetting will accept
            // them.
            setting.DomainGroupToRoleDictionaryIsValid = true;
            foreach (var item in this.DomainSetting.GroupToRoleDictionary)
            {
                setting.DomainGroupToRoleDictionary[item.Key] = item.Value;
            }

            setting.DomainAttributeToPropertyDictionaryIsValid = true;
            foreach (var item in this.DomainSetting.AttributeToPropertyDictionary)
            {
                setting.DomainAttributeToPropertyDictionary[item.Key] = item.Value;
            }

            foreach (var item in this.FieldRestrictions)
            {
                setting.FieldRestriction[item.Key] = item.Value;
            }

            return setting;
        }

        #endregion Methods

        #region Nested Types

        /// <summary>
        /// Implements the accounting field restriction dictionary.
        /// </summary>
        /// <remarks>
        /// Using a custom implementation of a Dictionary makes serialization easier.
        /// </remarks>
        [Serializable]
        [CollectionDataContract(Name = "AccountingFieldRestrictionDictionary", ItemName = "Item")]
        public class LantavoAccountingFieldRestrictionDictionary : Dictionary<Int32, LantavoAccountingFieldRestriction>
        {
#pragma warning disable 1591
            /// <summary>
            /// Initializes a new instance of the <see cref="LantavoAccountingFieldRestrictionDictionary"/> class.
            /// </summary>
            public LantavoAccountingFieldRestrictionDictionary()
            {
            }

            /// <summary>
            /// Initializes a new instance of the <see cref="LantavoAccountingFieldRestrictionDictionary" /> class
            /// with serialized data.
            /// </summary>
            /// <param name="info">The <see cref="SerializationInfo" /> that holds the serialized object data about the exception being thrown.</param>
            /// <param name="context">The <see cref="StreamingContext" /> that contains contextual information about the source or destination.</param>
            protected LantavoAccountingFieldRestrictionDictionary(SerializationInfo info, StreamingContext context)
                : base(info, context)
            {
            }

#pragma warning restore 1591
        }

        #endregion Nested Types
    }
}
