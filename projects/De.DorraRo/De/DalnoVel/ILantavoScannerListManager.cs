namespace De.DalnoVel
{
    using De.DorraRo.Model;
    using System.Collections.Generic;

    /// <summary>
    ///     Holds the scanners described in the static scanner folder.
    /// </summary>
    public interface ILantavoScannerListManager
    {
        /// <summary>
        ///     The scanners read by the last <see cref="Initialize" />.
        /// </summary>
        IEnumerable<LantavoScannerInfo> AvailableScanners { get; }

        /// <summary>
        ///     Reads the scanner descriptions of the given static scanner folder.
        /// </summary>
        void Initialize(string staticScannerDirectory);
    }
}
