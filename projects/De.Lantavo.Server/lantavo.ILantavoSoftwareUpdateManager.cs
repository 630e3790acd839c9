/*
 * Contract for software updates keyed by a Guid id: a package received for verification with its
 * location, a verify status, an install confirmation, a shutdown trigger and path combining.
 */
using System;
using De.DorraRo;

namespace De.Lantavo.Server
{
    public interface ILantavoSoftwareUpdateManager
    {
        void Initialize();
        void UpdateVerified(System.Guid id, LantavoUpdatePackageStatus verifyStatus);
        void ConfirmUpdateInstall(System.Guid id, bool doInstall);
        void ReceivedUpdateForVerification(Guid id, Guid clientId, string updatePackageLocation);
        void TriggerShutdown();
        string CombinePathWithFileName(string fileNamePath);
    }
}
