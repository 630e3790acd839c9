namespace De.DorraRo.Model
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Runtime.Serialization;

    /// <summary>
    /// A user of the user accounting: a local user (stored in the accounting database) or a user of
    /// the directory service (domain user, with <see cref="Sid"/> and <see cref="DistinguishedName"/>).
    /// </summary>
    [DataContract(IsReference = true)]
    public class LantavoUser : LantavoPasswordAccountingBase
    {
        private string _sid;

        /// <summary>
        /// Compares users by their id.
        /// </summary>
        public static IEqualityComparer<LantavoUser> IdComparer { get; } = new LantavoIdComparer<LantavoUser>(x => x.Id);

        [DataMember]
        public string FirstName { get; set; }

        [DataMember]
        public string LastName { get; set; }

        [DataMember]
        public string Email { get; set; }

        [DataMember]
        public string Language { get; set; }

        [DataMember]
        public string CardNumber { get; set; }

        [DataMember]
        public bool AllowAuthenticateByCard { get; set; }

        [DataMember]
        public DateTime? CreatedAt { get; set; }

        /// <summary>
        /// Gets or sets the security id; a local user's id is its id as invariant text.
        /// </summary>
        [DataMember]
        public string Sid
        {
            get { return this._sid ?? this.Id.ToString(CultureInfo.InvariantCulture); }
            set { this._sid = value; }
        }

        /// <summary>
        /// Gets or sets the distinguished name of a domain user.
        /// </summary>
        [DataMember]
        public string DistinguishedName { get; set; }

        /// <summary>
        /// Gets whether the user is a local user (not from the directory service).
        /// </summary>
        public bool IsLocal
        {
            get { return string.IsNullOrEmpty(this.DistinguishedName); }
        }

        [DataMember]
        public List<LantavoRole> Roles { get; set; } = new List<LantavoRole>();

        /// <summary>
        /// Returns the features of the user's active roles, each once.
        /// </summary>
        public List<LantavoFeature> GetFeatures()
        {
            return this.Roles.Where(x => x != null && x.IsActive && !x.IsDeleted)
                .SelectMany(x => x.Features).Where(x => x != null)
                .GroupBy(x => x.Id).Select(x => x.First()).ToList();
        }

        /// <summary>
        /// Replaces the roles by the instances of <paramref name="roles"/> with the same ids; unknown roles are dropped.
        /// </summary>
        public void UpdateRoleReferences(IEnumerable<LantavoRole> roles)
        {
            var available = roles.ToList();
            var updated = this.Roles.Select(x => available.FirstOrDefault(y => y.Id == x.Id)).Where(x => x != null).ToList();
            this.Roles.Clear();
            this.Roles.AddRange(updated);
        }

        /// <summary>
        /// Copies the content of <paramref name="other"/>; returns true if anything changed.
        /// </summary>
        public bool CopyContentFrom(LantavoUser other, bool excludeReferences = false, bool excludeId = false, params string[] excludedProperties)
        {
            return this.CopyContentFromBase(other, excludeReferences, excludeId, excludedProperties);
        }
    }
}
