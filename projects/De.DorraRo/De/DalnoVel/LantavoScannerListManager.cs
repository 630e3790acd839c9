namespace De.DalnoVel
{
    using De.DorraRo;
    using De.DorraRo.Model;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Xml.Serialization;

    /// <summary>
    ///     Reads the scanner descriptions of the static scanner folder: every XML file of the folder and of its
    ///     sub folders describes one scanner (<see cref="LantavoScannerInfo" />).
    /// </summary>
    public class LantavoScannerListManager : ILantavoScannerListManager
    {
    #region Private Fields

        private readonly List<LantavoScannerInfo> _availableScanners = new List<LantavoScannerInfo>();
        private readonly object _lock = new object();

    #endregion

    #region Public Properties

        /// <summary>
        ///     The scanners read by the last <see cref="Initialize" />, ordered by their index.
        /// </summary>
        public IEnumerable<LantavoScannerInfo> AvailableScanners
        {
            get
            {
                lock (this._lock)
                {
                    return this._availableScanners.ToList();
                }
            }
        }

    #endregion

    #region Public Methods

        /// <summary>
        ///     Checks the driver of every scanner of the list and sets its <see cref="LantavoScannerInfo.Installed" />:
        ///     a driver is installed when its driver folder exists. True when every scanner's driver is installed.
        /// </summary>
        public static bool CheckAllScanner(IEnumerable<LantavoScannerInfo> scannerInfos)
        {
            if (scannerInfos == null)
            {
                throw new ArgumentNullException("scannerInfos");
            }

            var allInstalled = true;
            foreach (var scannerInfo in scannerInfos)
            {
                scannerInfo.Installed = !string.IsNullOrEmpty(scannerInfo.DriverDirectory) && Directory.Exists(scannerInfo.DriverDirectory);
                allInstalled &= scannerInfo.Installed.Value;
            }

            return allInstalled;
        }

        /// <summary>
        ///     Reads the scanner descriptions of the given static scanner folder; a file that cannot be read is traced
        ///     and left out. A scanner without resource folder gets the folder of its file.
        /// </summary>
        public void Initialize(string staticScannerDirectory)
        {
            var scanners = new List<LantavoScannerInfo>();
            if (!string.IsNullOrEmpty(staticScannerDirectory) && Directory.Exists(staticScannerDirectory))
            {
                var serializer = new XmlSerializer(typeof(LantavoScannerInfo));
                foreach (var file in Directory.EnumerateFiles(staticScannerDirectory, "*.xml", SearchOption.AllDirectories))
                {
                    try
                    {
                        var scannerInfo = LantavoXmlManager.XmlToEntity<LantavoScannerInfo>(file, serializer);
                        if (scannerInfo != null)
                        {
                            if (string.IsNullOrEmpty(scannerInfo.ResourceDirectory))
                            {
                                scannerInfo.ResourceDirectory = Path.GetDirectoryName(file);
                            }

                            scanners.Add(scannerInfo);
                        }
                    }
                    catch (Exception e)
                    {
                        LantavoTracer.TraceWarning("The scanner description '{0}' cannot be read: {1}", file, e.Message);
                    }
                }
            }
            else
            {
                LantavoTracer.TraceWarning("The static scanner folder '{0}' does not exist.", staticScannerDirectory);
            }

            lock (this._lock)
            {
                this._availableScanners.Clear();
                this._availableScanners.AddRange(scanners.OrderBy(x => x.ScannerIndex));
            }
        }

    #endregion
    }
}
