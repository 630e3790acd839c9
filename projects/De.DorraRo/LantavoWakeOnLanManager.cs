using System;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;

namespace De.DorraRo
{
    public class LantavoWakeOnLanManager : ILantavoWakeOnLanManager
    {
        #region Constants

        /// <summary>
        ///   The port the magic packet is sent to
        /// </summary>
        private const int NETWORK_PORT = 12287;

        #endregion

        #region Methods

        /// <summary>
        /// Gets the i p address as int32.
        /// </summary>
        /// <param name="ipAddress">The ip address.</param>
        /// <returns></returns>
        public int GetIPAddressAsInt32(string ipAddress)
        {
            return GetIPAddressAsInt32(IPAddress.Parse(ipAddress));
        }

        /// <summary>
        ///   Using socket to Send magic packet in order to Wake up Remote Computer
        ///   Needed macAddressBytesData: MAC address of Remote Computer
        /// </summary>
        public bool WakeUpOverLan(byte[] macAddressBytesData, byte[] ipAddressBytes)
        {
            bool success = false;
            // Anything other than exactly six bytes sends nothing and returns false.
            if (macAddressBytesData != null && macAddressBytesData.Length == 6)
            {
                using (var client = new UdpClient())
                {
                    if (ipAddressBytes != null)
                    {
                        // With an address the packet goes to that host; with null it goes to the
                        // limited broadcast address. The broadcast option is set in both cases.
                        client.Connect(new IPAddress(ipAddressBytes), NETWORK_PORT);
                    }
                    else
                    {
                        client.Connect(IPAddress.Broadcast, NETWORK_PORT);
                    }

                    client.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, 1);

                    // See http://en.wikipedia.org/wiki/Wake-on-LAN#Magic_packet for details.
                    int index = 0;
                    // 102 bytes = 6 bytes of 0xFF followed by the six-byte MAC repeated 16 times
                    // (6 + 16 * 6).
                    var magicPacket = new byte[102];
                    for (int i = 0; i < 6; i++)
                    {
                        magicPacket[index++] = 0xff; // Leading dummy bytes.
                    }

                    for (int i = 0; i < 16; i++)
                    {
                        Array.Copy(macAddressBytesData, 0, magicPacket, index, macAddressBytesData.Length);
                        index += macAddressBytesData.Length;
                    }

                    // Success only means the socket accepted the datagram; UDP gives no sign that
                    // the target woke up.
                    success = client.Send(magicPacket, index) > 0;

                    LantavoTracer.TraceInfo("Sent magic packet to {0} returned {1}.", BitConverter.ToString(macAddressBytesData), success);
                }
            }

            return success;
        }

        /// <summary>
        ///   Using socket to Send magic packet in order to Wake up Remote Computer
        ///   Needed macAddressString: MAC address of Remote Computer
        /// </summary>
        public bool WakeUpOverLan(string macAddressString, byte[] ipAddressBytes)
        {
            bool success = false;
            if (!string.IsNullOrWhiteSpace(macAddressString))
            {
                int index = 0;
                var macAddressBytesData = new byte[6];
                // Expects 12 hex digits with no separators, e.g. "001A2B3C4D5E"; "00-1A-..." would
                // parse the wrong pairs, and a string shorter than 12 characters throws.
                for (int i = 0; i < 6; i++)
                {
                    macAddressBytesData[index++] = byte.Parse(macAddressString.Substring(2 * i, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                }

                success = WakeUpOverLan(macAddressBytesData, ipAddressBytes);
            }

            return success;
        }

        /// <summary>
        /// Requests the mac address from a host name or address.
        /// </summary>
        /// <param name="host">The host.</param>
        /// <returns></returns>
        public byte[] RequestMacAddressFromHost(string host)
        {
            // Resolves the name to the first IPv4 address, then asks ARP; null at either step
            // gives null.
            return RequestMacAddressFromIpAddress(RequestIpAddressFromHost(host));
        }

        /// <summary>
        /// Gets the MAC addressfrom an IP address.
        /// </summary>
        /// <param name="ipAddressString">Ip address string.</param>
        /// <returns></returns>
        public byte[] RequestMacAddressFromIpAddress(string ipAddressString)
        {
            byte[] macAddressBytesData = null;

            if (!string.IsNullOrWhiteSpace(ipAddressString))
            {
                try
                {
                    // Only a malformed address is caught here; other failures are caught in the
                    // private overload.
                    macAddressBytesData = RequestMacAddressFromIpAddress(IPAddress.Parse(ipAddressString));
                }
                catch (FormatException ex)
                {
                    LantavoTracer.TraceException(ex);
                }
            }
            else
            {
                LantavoTracer.TraceWarning("Cannot get an ip address from an empty string.");
            }
            return macAddressBytesData;
        }

        /// <summary>
        /// Requests the ip address as int from host.
        /// </summary>
        /// <param name="hostNameOrAddress">The host name or address.</param>
        /// <returns></returns>
        public byte[] RequestIpAddressAsIntFromHost(string hostNameOrAddress)
        {
            var ipAddress = RequestIpAddressFromHost(hostNameOrAddress);
            return ipAddress != null ? ipAddress.GetAddressBytes() : null;
        }

        /// <summary>
        ///   From a machine name a ip address is identified.
        /// </summary>
        /// <param name="hostNameOrAddress">Ip address string or host name to get the ip address for</param>
        /// <returns>The ip address.</returns>
        private static IPAddress RequestIpAddressFromHost(string hostNameOrAddress)
        {
            IPAddress ipAddress = null;
            if (!string.IsNullOrWhiteSpace(hostNameOrAddress))
            {
                try
                {
                    // Only IPv4 addresses are taken because ARP is IPv4 only; a host with only
                    // IPv6 entries gives null.
                    foreach (IPAddress hostAddress in Dns.GetHostEntry(hostNameOrAddress).AddressList)
                    {
                        if (hostAddress.AddressFamily == AddressFamily.InterNetwork)
                        {
                            ipAddress = hostAddress;
                            LantavoTracer.TraceInfo("For host {0} the ip {1} was found.", hostNameOrAddress.ToString(), ipAddress.ToString());
                            break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    LantavoTracer.TraceException(ex, "host: {0}", hostNameOrAddress);
                }
            }

            return ipAddress;
        }

        /// <summary>
        ///   Gets the MAC address.
        /// </summary>
        /// <param name="ipAddress">Ip address string to get mac address for</param>
        /// <returns>The MAC address.</returns>
        private static byte[] RequestMacAddressFromIpAddress(IPAddress ipAddress)
        {
            byte[] macAddressBytesData = null;

            if (ipAddress != null)
            {
                var macAddress = new byte[6];
                var macAddressByteCount = macAddress.Length;
                var length = macAddressByteCount;
                try
                {
                    // Returns the MAC only when SendARP reports 0 and filled all six bytes; any
                    // other result gives null.
                    if (NativeMethods.SendArp(GetIPAddressAsInt32(ipAddress), 0x0, macAddress, ref length) == 0 && length == macAddressByteCount)
                    {
                        macAddressBytesData = macAddress;
                        LantavoTracer.TraceInfo("For ip {0} the mac {1} was found.", ipAddress.ToString(), BitConverter.ToString(macAddress));
                    }
                }
                catch (Exception ex)
                {
                    LantavoTracer.TraceException(ex);
                }
            }

            return macAddressBytesData;
        }

        /// <summary>
        /// Gets the i p address as int32.
        /// </summary>
        /// <param name="ipAddress">The ip address.</param>
        /// <returns></returns>
        private static int GetIPAddressAsInt32(IPAddress ipAddress)
        {
            return BitConverter.ToInt32(ipAddress.GetAddressBytes(), 0x0);
        }
        #endregion

        #region Nested

        /// <summary>
        /// P/Invoke methods exposed from iphlpapi.dll
        /// </summary>
        internal static class NativeMethods
        {
            #region Methods

            /// <summary>
            /// This particular configuration gets Hardware (MAC) Address from IP Address
            /// </summary>
            /// <param name="destIpAddress">Target IP Address</param>
            /// <param name="srcIpAddress">Source IP Address</param>
            /// <param name="macAddress">Target Hardware Address</param>
            /// <param name="macAddressLength">Hardware Address Length</param>
            /// <returns>int</returns>
            [DllImport("Iphlpapi.dll", EntryPoint = "SendARP")]
            internal static extern int SendArp(int destIpAddress, int srcIpAddress, [Out] Byte[] macAddress, ref int macAddressLength);
            #endregion
        }

        #endregion
    }
}
