using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Text;
using De.DorraRo;

namespace De.Lantavo.BroadcastSearch
{
    /// <summary>
    /// Asks a host over SNMP (v1, community "public", UDP port 161) for the system description its agent reports,
    /// which carries the software version of a job server.
    /// </summary>
    public static class LantavoSnmpHelper
    {
        private const int SnmpPort = 161;
        private const int TimeoutMilliseconds = 1000;

        // sysDescr.0 (1.3.6.1.2.1.1.1.0), BER-encoded.
        private static readonly byte[] SysDescrOid = { 0x2B, 6, 1, 2, 1, 1, 1, 0 };

        /// <summary>
        /// Gets the version text the host reports; null if the host does not answer.
        /// </summary>
        public static string GetHostVersion(string host)
        {
            if (string.IsNullOrWhiteSpace(host))
            {
                return null;
            }

            try
            {
                using (var client = new UdpClient())
                {
                    client.Client.ReceiveTimeout = TimeoutMilliseconds;
                    var request = CreateGetRequest(Environment.TickCount & 0x7FFFFFFF);
                    client.Send(request, request.Length, host, SnmpPort);
                    System.Net.IPEndPoint remote = null;
                    return ReadLastOctetString(client.Receive(ref remote));
                }
            }
            catch (SocketException ex)
            {
                LantavoTracer.TraceDebug("No SNMP answer from {0}: {1}", host, ex.Message);
                return null;
            }
        }

        private static byte[] CreateGetRequest(int requestId)
        {
            var varBind = Tlv(0x30, Concat(Tlv(0x06, SysDescrOid), Tlv(0x05, new byte[0])));
            var pdu = Tlv(0xA0, Concat(Tlv(0x02, BitConverter.GetBytes(requestId).Reverse()), Tlv(0x02, new byte[] { 0 }), Tlv(0x02, new byte[] { 0 }), Tlv(0x30, varBind)));
            return Tlv(0x30, Concat(Tlv(0x02, new byte[] { 0 }), Tlv(0x04, Encoding.ASCII.GetBytes("public")), pdu));
        }

        // The value of the answer's variable binding is its last octet string.
        private static string ReadLastOctetString(byte[] response)
        {
            string result = null;
            var index = 0;
            while (index < response.Length - 1)
            {
                var tag = response[index++];
                var length = (int)response[index++];
                if (length > 0x80)
                {
                    var count = length & 0x7F;
                    length = 0;
                    for (var i = 0; i < count; i++)
                    {
                        length = (length << 8) | response[index++];
                    }
                }

                if (tag == 0x30 || tag == 0xA2)
                {
                    continue;
                }
                if (tag == 0x04 && index + length <= response.Length)
                {
                    result = Encoding.UTF8.GetString(response, index, length);
                }
                index += length;
            }
            return result;
        }

        private static byte[] Tlv(byte tag, byte[] value)
        {
            var header = value.Length < 0x80
                ? new[] { tag, (byte)value.Length }
                : new[] { tag, (byte)0x82, (byte)(value.Length >> 8), (byte)value.Length };
            return Concat(header, value);
        }

        private static byte[] Concat(params byte[][] parts)
        {
            var result = new List<byte>();
            foreach (var part in parts)
            {
                result.AddRange(part);
            }
            return result.ToArray();
        }

        private static byte[] Reverse(this byte[] bytes)
        {
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(bytes);
            }
            return bytes;
        }
    }
}
