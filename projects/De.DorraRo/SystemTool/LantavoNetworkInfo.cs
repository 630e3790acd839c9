namespace De.DorraRo.SystemTool
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Net;
    using System.Net.NetworkInformation;
    using System.Net.Sockets;

    /// <summary>
    /// The configuration of the computer's main network adapter (the first operational adapter with a
    /// gateway, else the first operational one), read when the instance is created, and the changes of the
    /// network and system configuration. The configuration belongs to the operating system: where it offers
    /// no way to change it, a change reports <see cref="LantavoWmiResult.NotSupported"/>.
    /// </summary>
    public class LantavoNetworkInfo
    {
        private readonly NetworkInterface _adapter;

        public LantavoNetworkInfo()
        {
            var adapters = NetworkInterface.GetAllNetworkInterfaces()
                .Where(x => x.OperationalStatus == OperationalStatus.Up && x.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .ToList();
            this._adapter = adapters.FirstOrDefault(x => Read(() => x.GetIPProperties().GatewayAddresses.Any(), false)) ?? adapters.FirstOrDefault();
            this.HostName = Dns.GetHostName();
            if (this._adapter == null)
            {
                return;
            }

            var properties = this._adapter.GetIPProperties();
            var unicast = Read(() => properties.UnicastAddresses.ToList(), new List<UnicastIPAddressInformation>());
            this.MacAddress = string.Join("-", this._adapter.GetPhysicalAddress().GetAddressBytes().Select(b => b.ToString("X2")));
            this.IpAddresses = unicast.Select(x => x.Address).ToList();
            this.SubnetMasks = unicast.Where(x => x.Address.AddressFamily == AddressFamily.InterNetwork).Select(x => Read(() => x.IPv4Mask, null)).Where(x => x != null).ToList();
            this.Gateways = Read(() => properties.GatewayAddresses.Select(x => x.Address).ToList(), new List<IPAddress>());
            this.NameServers = Read(() => properties.DnsAddresses.ToList(), new List<IPAddress>());
            this.WinsServers = Read(() => properties.WinsServersAddresses.ToList(), new List<IPAddress>());
            this.DhcpEnabled = Read(() => properties.GetIPv4Properties().IsDhcpEnabled, false);
            this.DnsObtainedAutomatically = this.DhcpEnabled;
            var ipV6 = unicast.FirstOrDefault(x => x.Address.AddressFamily == AddressFamily.InterNetworkV6 && !x.Address.IsIPv6LinkLocal);
            this.IpV6SubnetPrefixLength = ipV6 == null ? 0 : Read(() => ipV6.PrefixLength, 64);
            this.IpV6DhcpEnabled = ipV6 != null && Read(() => ipV6.PrefixOrigin == PrefixOrigin.Dhcp || ipV6.PrefixOrigin == PrefixOrigin.RouterAdvertisement, false);
            this.IpV6DnsObtainedAutomatically = this.IpV6DhcpEnabled;
        }

        public string HostName { get; private set; }

        public string MacAddress { get; private set; } = string.Empty;

        public bool DhcpEnabled { get; private set; }

        public bool DnsObtainedAutomatically { get; private set; }

        public bool IpV6DhcpEnabled { get; private set; }

        public bool IpV6DnsObtainedAutomatically { get; private set; }

        public int IpV6SubnetPrefixLength { get; private set; }

        public IEnumerable<IPAddress> IpAddresses { get; private set; } = new List<IPAddress>();

        public IEnumerable<IPAddress> SubnetMasks { get; private set; } = new List<IPAddress>();

        public IEnumerable<IPAddress> Gateways { get; private set; } = new List<IPAddress>();

        public IEnumerable<IPAddress> NameServers { get; private set; } = new List<IPAddress>();

        public IEnumerable<IPAddress> WinsServers { get; private set; } = new List<IPAddress>();

        public LantavoWmiResult ActivateDhcp()
        {
            return NotSupported("ActivateDhcp");
        }

        public LantavoWmiResult SetStaticIp(IPAddress ipAddress, IPAddress subnetMask)
        {
            return NotSupported("SetStaticIp");
        }

        public LantavoWmiResult SetGateways(IEnumerable<IPAddress> gateways)
        {
            return NotSupported("SetGateways");
        }

        public LantavoWmiResult SetNameServers(IEnumerable<IPAddress> nameServers)
        {
            return NotSupported("SetNameServers");
        }

        public LantavoWmiResult SetWinsServers(IEnumerable<IPAddress> winsServers)
        {
            return NotSupported("SetWinsServers");
        }

        public static LantavoWmiResult ActivateIpV6Dhcp()
        {
            return NotSupported("ActivateIpV6Dhcp");
        }

        public static LantavoWmiResult SetStaticIpV6(IPAddress ipAddress, int subnetPrefixLength, IPAddress gateway)
        {
            return NotSupported("SetStaticIpV6");
        }

        public static LantavoWmiResult SetIpV6NameServers(IEnumerable<IPAddress> nameServers)
        {
            return NotSupported("SetIpV6NameServers");
        }

        public static LantavoWmiResult SetHostName(string hostName)
        {
            return NotSupported("SetHostName");
        }

        /// <summary>
        /// Restarts the computer.
        /// </summary>
        public static LantavoWmiResult Reboot()
        {
            bool isWindows = LantavoNewTools.IsWindows();
            LantavoTracer.TraceInfo("Restarting the computer.");
            using (Process.Start("shutdown", isWindows ? "/r /t 0" : "-r now"))
            {
            }

            return LantavoWmiResult.Success;
        }

        private static LantavoWmiResult NotSupported(string change)
        {
            LantavoTracer.TraceWarning("The network configuration cannot be changed here ({0}).", change);
            return LantavoWmiResult.NotSupported;
        }

        private static T Read<T>(Func<T> read, T fallback)
        {
            try
            {
                return read();
            }
            catch (Exception ex) when (ex is NotImplementedException || ex is PlatformNotSupportedException || ex is NetworkInformationException)
            {
                return fallback;
            }
        }
    }
}
