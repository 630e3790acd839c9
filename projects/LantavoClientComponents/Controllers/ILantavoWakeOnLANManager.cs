namespace De.Lantavo.Client.Common.Controllers
{
    using System.Net;

    /// <summary>
    /// Wakes a server over the LAN and finds its hardware address.
    /// </summary>
    public interface ILantavoWakeOnLANManager
    {
        /// <summary>
        /// Sends the magic packet for the hardware address.
        /// </summary>
        void WakeUpOverLan(byte[] macAddress, IPAddress broadcastAddress);

        /// <summary>
        /// Gets the hardware address of the host; null if it cannot be found.
        /// </summary>
        byte[] RequestMacAddressFromHost(string host);
    }
}
