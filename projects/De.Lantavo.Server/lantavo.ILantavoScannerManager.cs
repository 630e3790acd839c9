/*
 * Contract exposing the available scanners, an Initialize step and an Initialized flag.
 */
using System.Collections.Generic;
using De.DorraRo.Model;

namespace De.Lantavo.Server
{
    public interface ILantavoScannerManager
    {
        bool Initialized { get; }
        IEnumerable<LantavoScannerInfo> AvailableScanners { get; } 
        void Initialize();
    }
}
