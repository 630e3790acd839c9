/*
 * Declares license state and updates: an update with or without a key code, feature checks by
 * integer index, activation and validity checks, license data retrieval, and a change event.
 */
using De.DorraRo;
using System;

namespace De.Lantavo.Server
{
    public interface ILantavoLicenseManager
    {
        event EventHandler<LantavoLicenseChangedEventArgs> LicenseChanged;

        void UpdateLicense();
        void UpdateLicense(string keyCode);

        bool IsFeatureLicensed(int index);
        bool IsActivated();

        int Psn
        {
            get;
            set;
        }

        bool IsValidLicense
        {
            get;
        }

        LantavoKeyCodeData GetLicenseData();
    }
}
