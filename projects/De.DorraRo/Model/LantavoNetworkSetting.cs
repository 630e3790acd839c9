namespace De.DorraRo.Model
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// The network configuration of the server's network adapter (IPv4, IPv6, name servers, host name).
    /// </summary>
    [DataContract]
    public class LantavoNetworkSetting
    {
        /// <summary>
        /// Raised when <see cref="Merge"/> changed a value.
        /// </summary>
        public event EventHandler MergeChangedProperties;

        [DataMember]
        public string HostName { get; set; }

        [DataMember]
        public string MacAddress { get; set; }

        [DataMember]
        public bool IsIpAddressObtainedAutomatically { get; set; }

        [DataMember]
        public string IpAddress { get; set; }

        [DataMember]
        public string SubnetMask { get; set; }

        [DataMember]
        public string DefaultGateway { get; set; }

        [DataMember]
        public bool IsDnsServerObtainedAutomatically { get; set; }

        [DataMember]
        public string DnsServerAddress { get; set; }

        [DataMember]
        public string WinsServerAddress { get; set; }

        [DataMember]
        public bool IsIpV6AddressObtainedAutomatically { get; set; }

        [DataMember]
        public string IpV6Address { get; set; }

        [DataMember]
        public int IpV6SubnetPrefixLength { get; set; }

        [DataMember]
        public string IpV6DefaultGateway { get; set; }

        [DataMember]
        public bool IsIpV6DnsServerObtainedAutomatically { get; set; }

        [DataMember]
        public string IpV6DnsServerAddress { get; set; }

        [DataMember]
        public string IpV6AlternateDnsServerAddress { get; set; }

        /// <summary>
        /// Takes the values of <paramref name="other"/> over.
        /// </summary>
        /// <returns>Whether a value changed.</returns>
        public bool Merge(LantavoNetworkSetting other)
        {
            if (other == null)
            {
                return false;
            }

            bool changed = LantavoDataContractCloner.ToXml(this) != LantavoDataContractCloner.ToXml(other);
            LantavoDataContractCloner.CopyDataMembers(other, this);
            if (changed)
            {
                this.MergeChangedProperties?.Invoke(this, EventArgs.Empty);
            }

            return changed;
        }
    }
}
