namespace De.DorraRo.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// A claim the server grants a client or user: a type, the resource it is about and the right.
    /// </summary>
    [DataContract]
    public class LantavoClaim
    {
        /// <summary>
        /// Claim type of the authentication token (resource: the token Guid as string).
        /// </summary>
        public const string AuthenticationClaimType = "http://www.vendor.example/claims/authentication";

        /// <summary>
        /// Claim type of the server's assembly version (resource: the version as string).
        /// </summary>
        public const string VersionClaimType = "http://www.vendor.example/claims/version";

        public LantavoClaim(string claimType, object resource, string right)
        {
            this.ClaimType = claimType;
            this.Resource = resource;
            this.Right = right;
        }

        [DataMember]
        public string ClaimType { get; private set; }

        [DataMember]
        public object Resource { get; private set; }

        [DataMember]
        public string Right { get; private set; }

        public override string ToString()
        {
            return this.ClaimType + ": " + this.Resource;
        }
    }
}
