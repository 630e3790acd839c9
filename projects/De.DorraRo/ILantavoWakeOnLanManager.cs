namespace De.DorraRo
{
    /// <summary>
    /// Wakes a computer (the server) over the network and finds its MAC address.
    /// </summary>
    public interface ILantavoWakeOnLanManager
    {
        /// <summary>
        /// Sends the magic packet to the MAC address (to the broadcast address if ipAddressBytes is null).
        /// </summary>
        bool WakeUpOverLan(byte[] macAddressBytesData, byte[] ipAddressBytes);

        /// <summary>
        /// The MAC address of a host, or null.
        /// </summary>
        byte[] RequestMacAddressFromHost(string host);
    }
}
