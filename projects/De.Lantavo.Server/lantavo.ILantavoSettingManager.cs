/*
 * Contract for server-wide settings: server type, data directory, server and network settings, the
 * scan counter, scanner firmware and serial number, the culture, and the map from standard preview
 * sizes to pixel sizes. It also acts on the machine itself: setting the time and time zone,
 * network configuration, rebooting, reading domain membership, and creating and using X.509
 * certificates.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Security.Cryptography.X509Certificates;
using De.DorraRo;
using De.DorraRo.Model;

namespace De.Lantavo.Server
{
    public interface ILantavoSettingManager
    {
        LantavoServerType ServerType { get; }
        string ServerDataDirectory { get; }
        LantavoServerSetting ServerSetting { get; }
        LantavoNetworkSetting NetworkSetting { get; }
        /// <summary>
        /// The getter returns a mutable Dictionary, so a caller holding it can change the mapping
        /// in place.
        /// </summary>
        Dictionary<LantavoStandardPreviewSize, LantavoPixelSize> StandardPreviewSizeDictionary { get; }
        LantavoScanCounter ScanCounter { get; }
        string ScannerFirmware { get; }
        string ScannerSerialNumber { get; }
        CultureInfo CurrentCulture { get; }
        void UpdateSystemSetting(LantavoSystemSetting setting);
        void UpdateScanCounter(LantavoScanCounter counter);
        void UpdateScannerFirmware(String scannerFirmware);
        void UpdateScannerSerialNumber(string scannerSerialNumber);
        LantavoTimeSetting RetrieveCurrentTimeSetting();
        void SetServerTime(DateTime time, string timeZoneId);
        /// <summary>
        /// Returns a result object, while RefreshNetworkSetting below reports only a bool.
        /// </summary>
        LantavoSystemSettingResult SetNetworkSetting(LantavoNetworkSetting setting);
        bool RefreshNetworkSetting();
        void DoReboot();
        /// <summary>
        /// Whether the machine is part of a domain (null when unknown) and the domain's name.
        /// </summary>
        (bool? isPartOfDomain, string domainName) GetDomainInformation();
        event EventHandler<EventArgs> ServerTimeChanged;
        /// <summary>
        /// Takes the address as a byte array and the certificate's validity as a TimeSpan, not as
        /// an end date.
        /// </summary>
        X509Certificate2 CreateSelfSignedCertificate(string fullyQualifiedDomainName, string altName, Byte[] ipV4Address, TimeSpan expirationLength);
        void SignTheClickOnceManifest(X509Certificate2 cert);

    }
}
