/*
 * Runs the shared state machine for a scan service, while a derived class supplies the
 * device-specific start, reset, stop, init, light normalization and width detection operations. A
 * caller picks a scanner with SetActiveScanner and submits a request while Idle. SetScanRequest
 * then moves to Scanning, creates a fresh sliding stream, chooses an output path and hands off to
 * StartScan. The derived class reports the image format through DoProcessInit, which moves the
 * state to ReadyToSend, pushes bytes through DoProcessData and ends with DoScanFinished (Finished
 * or Error). The caller reads preview info, the stream and the result in those states, then
 * CloseScan returns to Idle; stream writes and format updates share one lock.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using De.DorraRo;
using De.DorraRo.Model;
using De.Lantavo.GraphicsEngine;
using De.Lantavo.ScanService;
using System.ComponentModel;

namespace De.Lantavo.Scanner
{
    /// <summary>
    /// Abstract base implementation of <see cref = "ILantavoScanService" />.
    /// </summary>
    public abstract class LantavoScanCoreBase : ILantavoScanService, IDisposable
    {

        #region Fields 

        /// <summary>
        /// Advances once for every temp file name tried, starting at 0 per instance, so the first
        /// candidate is Scan_0.pgf and taken names are skipped.
        /// </summary>
        private int _scanCounter;
        /// <summary>
        /// Replaced on every scan request, written by DoProcessData and handed out by
        /// RetrievePreviewStream; CloseScan only drops the reference, while Dispose disposes it.
        /// </summary>
        private Stream _currentStream;
        /// <summary>
        /// Guards writes to the current stream and updates of the preview info, which arrive from
        /// the derived scanner code.
        /// </summary>
        private readonly object _syncRoot = new object();
        /// <summary>
        /// Filled by DoProcessInit and handed out only as a deep clone, so callers cannot change
        /// the stored values.
        /// </summary>
        private readonly LantavoPreviewInfoResponse _imageInfoResponse = new LantavoPreviewInfoResponse();
        private bool _disposed;

        #endregion

        #region Construction and Disposing

        [LantavoTraceEntryExit]
        protected LantavoScanCoreBase()
        {
            // Starting in black/white means the first colour request in SetScanRequest triggers a
            // scanner reset.
            ScanResult = new LantavoScanResult();
            LastScanColorMode = LantavoColorMode.BlackWhite;
            State = LantavoScanState.Idle;
            ScannerState = new LantavoScannerStatus();
        }


        public abstract bool LightNormalization();
        public abstract bool SetWidthDetection(LantavoCutMode cutMode);  

        protected abstract void StartScan(LantavoScanRequest scanRequest);

        /// <summary>
        /// Reset scanner and attempt to resort to normal operation
        /// status
        /// </summary>
        [LantavoTraceEntryExit]
        protected abstract bool DoResetScanner();

        [LantavoTraceEntryExit]
        protected abstract bool DoStopScanner();
        [LantavoTraceEntryExit]
        protected abstract bool DoInitScanner();

        /// <summary>
        /// Moves Idle to Scanning (SetScanRequest), Scanning to ReadyToSend (DoProcessInit), then
        /// to Finished or Error (DoScanFinished), and back to Idle (CloseScan); derived classes may
        /// also set it.
        /// </summary>
        protected LantavoScanState State { get; set; }
        /// <summary>
        /// Cleared by ResetScanner; nothing in this class sets it to true.
        /// </summary>
        protected bool IsFollowUpScan { get; set; }
        protected LantavoColorMode LastScanColorMode { get; set; }
        protected LantavoScannerInfo CurrentInstalledScanner { get; set; }
        protected LantavoScanResult ScanResult { get; set; }
        protected LantavoScannerStatus ScannerState { get; set; }


        /// <summary>
        /// Empty for preview scans, otherwise the unique temp file chosen by SetScanRequest.
        /// </summary>
        protected string CurrentFullPath { get; set; }

        /// <summary>
        /// Cleared by CloseScan and returned by RetrieveStateException; this class never assigns it
        /// a non-null value.
        /// </summary>
        protected Exception StateException { get; set; }

        #endregion

        #region ILantavoService methods

        /// <summary>
        /// Hook to return current status of the underlying scanner
        /// </summary>
        [SuppressMessage("Microsoft.Security", "CA2112:SecuredTypesShouldNotExposeFields")]
        public virtual LantavoScannerStatus RetrieveScannerStatus()
        {
            // Returns the stored instance itself, so the caller sees later changes made to it.
            return ScannerState;
        }

        /// <summary>
        /// Close streams etc.
        /// </summary>
        [LantavoTraceEntryExit]
        public bool CloseScan()
        {
            // Works from any state: the return value tells whether the scan had reached Finished,
            // but the state becomes Idle either way.
            ScanResult.ScanSuccessful = false;           
            _currentStream = null;
            StateException = null;
            bool success = State == LantavoScanState.Finished;
            State = LantavoScanState.Idle;
            return success;
        }

        /// <summary>
        /// Reset scanner during state idle
        /// </summary>
        [LantavoTraceEntryExit]
        public bool ResetScanner()
        {   
            // The return value of DoResetScanner is ignored; success only reports whether the
            // state was Idle. The colour mode and follow-up flag are reset even when no reset
            // happens.
            bool success;
            if (State == LantavoScanState.Idle)
            {
                DoResetScanner();
                success = true;
            }
            else
            {
                success = false;
            }
            LastScanColorMode = LantavoColorMode.BlackWhite;
            IsFollowUpScan = false;
            return success;
        }

        [LantavoTraceEntryExit]
        public LantavoPreviewInfoResponse RetrievePreviewInfo()
        {
            // The image format is only known once DoProcessInit has run, which is what moves the
            // state to ReadyToSend.
            if (State != LantavoScanState.ReadyToSend && State != LantavoScanState.Finished)
            {
                throw new InvalidOperationException(
                    LantavoNewToolsPortable.ExceptionFormat(
                        LantavoScanResources.MethodCalledInWrongState,
                        string.Format(CultureInfo.InvariantCulture, "{0} or {1}", LantavoScanState.ReadyToSend, LantavoScanState.Finished), State));
            }
            return LantavoNewTools.DeepClone(_imageInfoResponse);
        }

        [LantavoTraceEntryExit]
        public Stream RetrievePreviewStream()
        {
            if (State == LantavoScanState.ReadyToSend || State == LantavoScanState.Finished)
            {
                // Hands out the live stream, which DoProcessData may still be writing to while the
                // state is ReadyToSend.
                return _currentStream;
            }
            // Idle, Scanning and Error all yield null.
            return null;
        }

        [LantavoTraceEntryExit]
        public LantavoScannerInformation RetrieveScannerInformation()
        {
            LantavoScannerInformation result = null;

            if (CurrentInstalledScanner != null)
            {
                // Width detection counts as advanced when the scanner has no width list;
                // MaximumSize.Y is the length and X the width.
                result = new LantavoScannerInformation
                {
                    DisplayName = CurrentInstalledScanner.ScannerDescription.DisplayName,
                    ColorDepths = CurrentInstalledScanner.ColorDepth,
                    IsAdvancedPaperSizeDetectionSystem = CurrentInstalledScanner.WidthList == null,
                    MaximumLength = CurrentInstalledScanner.MaximumSize.Y,
                    MaximumWidth = CurrentInstalledScanner.MaximumSize.X,
                    FirmwareVersion = ScannerState.FirmwareVersion,
                    SerialNumber = ScannerState.SerialNumber
                };
            }
            else
            {
                // With no active scanner, an empty information object is returned instead of null.
                result = new LantavoScannerInformation();
            }

            return result;
        }

        [LantavoTraceEntryExit]
        public LantavoScanResult RetrieveScanResult()
        {
            // Only Finished or Error have a result; every other state throws.
            if (State != LantavoScanState.Finished && State != LantavoScanState.Error)
            {
                throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(
                        LantavoScanResources.MethodCalledInWrongState,
                        string.Format(CultureInfo.InvariantCulture, "{0} or {1}", LantavoScanState.Finished, LantavoScanState.Error), State));
            }

            LantavoNewTools.ConsoleWriteLine("| RetrieveScanResult()");
            if (State == LantavoScanState.Finished)
            {
                ScanResult.FullFileName = CurrentFullPath;
                // The size stays 0 for preview scans (empty path) and whenever the file length
                // cannot be read.
                ScanResult.FileSize = 0;
                if (!string.IsNullOrEmpty(CurrentFullPath))
                {
                    var fileInfo = new FileInfo(CurrentFullPath);
                    try
                    {
                        ScanResult.FileSize = fileInfo.Length;
                    }
                    catch (FileNotFoundException)
                    {
                        ScanResult.FileSize = 0;
                        LantavoTracer.TraceWarning("\"{0}\" does not exist or the Length property is called for a directory.", CurrentFullPath);
                    }
                    catch (IOException)
                    {
                        ScanResult.FileSize = 0;
                        LantavoTracer.TraceWarning("Refresh cannot update the state of the file or directory (\"{0}\").", CurrentFullPath);
                    }
                }
                else
                {
                    LantavoTracer.TraceWarning("CurrentFullPath is null or empty.");
                }
            }
            else if (State == LantavoScanState.Error)
            {
                // After an error, the file name is only reported if a partial file was actually
                // written; File.Exists is false for a null or empty path.
                ScanResult.FullFileName = string.Empty;
                if (File.Exists(CurrentFullPath))
                {
                    ScanResult.FullFileName = CurrentFullPath;
                }
                ScanResult.FileSize = 0;
            }
            
            // A clone is returned so the caller's copy is unaffected when later scans change the
            // stored result.
            return LantavoNewTools.DeepClone(ScanResult);
        }

        [LantavoTraceEntryExit]
        public LantavoScanState RetrieveState()
        {
            return State;
        }

        [LantavoTraceEntryExit]
        public Exception RetrieveStateException()
        {
            return StateException;
        }

        [LantavoTraceEntryExit]
        [SuppressMessage("Microsoft.Security", "CA2112:SecuredTypesShouldNotExposeFields")]
        public bool SetActiveScanner(LantavoScannerInfo scanner)
        {
            bool result = false;

            // An index of -1 stands for no scanner. Passing null while a scanner is active stops
            // it and calls DoInitScanner with no scanner set.
            int currentScannerIndex = CurrentInstalledScanner != null ? CurrentInstalledScanner.ScannerIndex : -1;
            int newScannerIndex = scanner != null ? scanner.ScannerIndex : -1;

            // Matching indexes mean nothing happens and false is returned. For example, current
            // index 2 and new index 2 give no re-init, even if a different object is passed.
            if (currentScannerIndex != newScannerIndex)
            {
                if (CurrentInstalledScanner != null)
                {
                    // The old scanner is stopped before it is replaced, so DoStopScanner still
                    // sees it as current.
                    DoStopScanner();
                }
                
                CurrentInstalledScanner = scanner;

                result = DoInitScanner();
            }
            return result;
        }

        public bool SetScannerSetting(LantavoScannerSetting scannerSetting)
        {
            if (scannerSetting == null)
            {
                throw new ArgumentNullException("scannerSetting");
            }

            // Only the argument is checked; the setting is not applied and the result is always
            // false.
            return false;
        }


        [LantavoTraceEntryExit]
        public bool SetScanRequest(LantavoScanRequest scanRequest)
        {
            if (scanRequest == null)
            {
                throw new ArgumentNullException("scanRequest");
            }

            // A finished or failed scan must be closed with CloseScan before a new request is
            // accepted.
            if (State != LantavoScanState.Idle)
            {
                throw new InvalidOperationException(
                    LantavoNewToolsPortable.ExceptionFormat(LantavoScanResources.MethodCalledInWrongState, LantavoScanState.Idle, State));
            }

            // Resets on any scan involving colour: BlackWhite→Color, Color→BlackWhite and
            // Color→Color all reset, BlackWhite→BlackWhite does not. ResetScanner sets the mode to
            // BlackWhite, which the next line overwrites.
            if (scanRequest.ColorMode == LantavoColorMode.Color || LastScanColorMode == LantavoColorMode.Color)
            {
                ResetScanner();
            }

            LastScanColorMode = scanRequest.ColorMode;
            State = LantavoScanState.Scanning;
            // Each request gets its own stream; the previous one is dropped without being
            // disposed.
            _currentStream = new LantavoSlidingStream();

            if (scanRequest.IsPreviewScan)
            {
                CurrentFullPath = string.Empty;
            }
            else
            {
                // Picks the first unused temp name; the counter also advances past names that
                // already exist, e.g. Scan_0 existing leads to Scan_1.
                do
                {
                    CurrentFullPath = Path.Combine(LantavoNewTools.GetTempPath(),
                        LantavoNewToolsPortable.InvariantFormat("Scan_{0}.pgf", _scanCounter++));
                } while (File.Exists(CurrentFullPath));
            }

            // State, stream and path are all set before StartScan, so callbacks from the derived
            // class find them ready.
            StartScan(scanRequest);
            return true;
        }

        #endregion

        #region Protected methods

        /// <summary>
        /// Returns true on failure and false on success, including when no stream exists. Only
        /// ObjectDisposedException is turned into an error; other exceptions propagate to the
        /// caller.
        /// </summary>
        protected bool DoProcessData(byte[] data, bool endOfData)
        {
            var error = false;
            if (_currentStream != null)
            {
                lock (_syncRoot)
                {
                    try
                    {
                        if (data != null)
                        {
                            _currentStream.Write(data, 0, data.Length);
                        }

                        if (endOfData)
                        {
                            // The end of data is signalled by a null, zero-length write to the
                            // stream.
                            _currentStream.Write(null, 0, 0);
                        }
                    }
                    catch (ObjectDisposedException)
                    {
                        error = true;
                    }
                }
            }
            return error;
        }


        [LantavoTraceEntryExit]
        protected void DoProcessInit(LantavoGraphicsDataFormat dataFormat)
        {
            // A null format is ignored, and the state check means only the first call per scan
            // fills the preview info.
            if (dataFormat != null)
            {
                lock (_syncRoot)
                {
                    if (State == LantavoScanState.Scanning)
                    {
                        if (dataFormat.IsColor)
                        {
                            _imageInfoResponse.ColorModel = LantavoColorModel.Rgb;
                            _imageInfoResponse.ColorsPerSample = 3;
                        }
                        else
                        {
                            _imageInfoResponse.ColorModel = LantavoColorModel.BlackAndWhite;
                            _imageInfoResponse.ColorsPerSample = 1;
                        }
                        // Bits per colour are fixed at 8, so a colour scan gives Rgb with 3
                        // samples of 8 bits, and black/white gives 1 sample of 8 bits.
                        _imageInfoResponse.BitsPerColor = 8;
                        _imageInfoResponse.DpiX = dataFormat.Resolution.HorizontalDpi;
                        _imageInfoResponse.DpiY = dataFormat.Resolution.VerticalDpi;
                        _imageInfoResponse.RowsPerImage = (uint)dataFormat.Size.Height;
                        _imageInfoResponse.SamplesPerRow = (uint)dataFormat.Size.Width;
                        _imageInfoResponse.BytesPerRow = dataFormat.BytesPerLine;


                        State = LantavoScanState.ReadyToSend;
                    }
                }
            }
        }

        /// <summary>
        /// An empty log name does nothing. Without a target folder the log is deleted; otherwise it
        /// is moved into the folder as "Scan &lt;ticks&gt; &lt;state&gt;.txt", e.g. "Scan 638…
        /// Finished.txt", replacing any file with that name. A missing log is traced as unexpected.
        /// </summary>
        protected void SaveGffLogFile(string logFile, string logFileFolder)
        {
            if (!string.IsNullOrEmpty(logFile))
            {
                if (string.IsNullOrEmpty(logFileFolder))
                {
                    LantavoTracer.TraceWarning("Gff log file {0} deleted as no target folder is given", logFile);
                    File.Delete(logFile);
                    return;
                }
                if (File.Exists(logFile))
                {
                    if (!Directory.Exists(logFileFolder))
                    {
                        Directory.CreateDirectory(logFileFolder);
                    }
                    var newName = Path.Combine(logFileFolder, string.Format(CultureInfo.InvariantCulture,
                                                                            "Scan {0} {1}.txt",
                                                                            DateTime.Now.Ticks, State));

                    if (File.Exists(newName))
                    {
                        File.Delete(newName);
                    }

                    File.Move(logFile, newName);
                    return;
                }

                LantavoTracer.TraceThisCannotHappen("Gff log file {0} not found", logFile);
            }
        }
        
        /// <summary>
        /// Called by the derived class to end a scan; RetrieveScanResult then builds the result
        /// based on the state set here.
        /// </summary>
        protected void DoScanFinished(bool success)
        {
            if (success)
            {
                State = LantavoScanState.Finished;
            }
            else
            {
                State = LantavoScanState.Error;
            }
        }

        #endregion





        /// <summary>
        /// Uses the standard dispose pattern: the stream is only disposed when called from
        /// Dispose(), and the flag makes repeated calls do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing && _currentStream != null)
                {
                    _currentStream.Dispose();
                    _currentStream = null;
                }
                _disposed = true;
            }
        }

        [LantavoTraceEntryExit]
        public void Dispose()
        {
            Dispose(true);
            // No finalizer needs to run, since the managed stream has already been released.
            GC.SuppressFinalize(this);
        }
    }
}
