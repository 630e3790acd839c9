using System;
using System.Diagnostics;
using System.IO;
using De.DorraRo;
using De.Lantavo.Ipc;

namespace De.Lantavo.GraphicsEngine
{
    /// <summary>
    /// A graphics engine instance in its own helper process (<see cref="BelriVoFactory.ClientProcessPath"/>): the commands go
    /// to the helper over a pipe, its replies come back as the events of the command parameter and of this instance.
    /// </summary>
    public class LantavoGraphicsCoreIpc : ILantavoGraphicsCoreInstance, IDisposable
    {
        private readonly object _syncRoot = new object();
        private readonly string _graphicsEngineDataPath;
        private readonly string _graphicsEngineDebugPath;
        private readonly bool _verbose;
        private readonly int _maximumTextRenderSize;
        private readonly bool _useCheckGamutEx;
        private readonly Guid _initRequestId = Guid.NewGuid();
        private readonly LantavoIpcServer _server;
        private Process _process;
        private Guid _currentRequestId;
        private bool _failed;
        private bool _disposed;

        /// <summary>
        /// Starts the helper process and initializes its engine; <see cref="CoreInitialized"/> or <see cref="CoreFailed"/> follows.
        /// </summary>
        public LantavoGraphicsCoreIpc(string gffPipeAndAppDomainNamePrefix, int id, string graphicsEngineDataPath, string graphicsEngineDebugPath,
            bool verbose, int maximumTextRenderSize, bool useCheckGamutEx)
        {
            this.Id = id;
            this._graphicsEngineDataPath = graphicsEngineDataPath;
            this._graphicsEngineDebugPath = graphicsEngineDebugPath;
            this._verbose = verbose;
            this._maximumTextRenderSize = maximumTextRenderSize;
            this._useCheckGamutEx = useCheckGamutEx;

            // the text before the first '.' names the helper's trace file
            string pipeId = (gffPipeAndAppDomainNamePrefix ?? string.Empty) + id + "." + Guid.NewGuid().ToString("N");
            this._server = new LantavoIpcServer(pipeId);
            this._server.Connected += this.Server_Connected;
            this._server.DataReceived += this.Server_DataReceived;
            this._server.PipeReadWriteError += this.Server_PipeReadWriteError;
            this._server.StartListeningThread();
            this._process = StartClientProcess(pipeId, gffPipeAndAppDomainNamePrefix);
            this._process.EnableRaisingEvents = true;
            this._process.Exited += this.Process_Exited;
        }

        public int Id { get; private set; }

        public bool Busy { get; set; }

        public LantavoGffCommand CurrentCommand { get; private set; }

        public bool Initialized { get; private set; }

        public event EventHandler CoreFailed;

        public event EventHandler<EventArgs> CoreInitialized;

        public event EventHandler<LantavoExecutingCommandEventArgs> ExecutingCommandFinished;

        public event EventHandler<LantavoExecutingCommandEventArgs> ExecutingCommandError;

        public event EventHandler<LantavoExecutingCommandMultipagePsEventArgs> ExecutingCommandMultipagePs;

        public event EventHandler<LantavoScannerStatusEventArgs> ScannerStatusReceived;

        /// <summary>
        /// Starts the helper: directly on Windows; under Mono through "mono", and through "xvfb-run" when there is no X display
        /// (the helper runs a WinForms message loop).
        /// </summary>
        private static Process StartClientProcess(string pipeId, string prefix)
        {
            string exe = BelriVoFactory.ClientProcessPath();
            string arguments = "\"" + pipeId + "\" \"" + prefix + "\"";
            var startInfo = new ProcessStartInfo(exe, arguments) { UseShellExecute = false, CreateNoWindow = true };
            if (LantavoNewTools.IsMono())
            {
                startInfo.FileName = "mono";
                startInfo.Arguments = "\"" + exe + "\" " + arguments;
                if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("DISPLAY")))
                {
                    startInfo.FileName = "xvfb-run";
                    startInfo.Arguments = "-a mono " + startInfo.Arguments;
                }
            }
            LantavoTracer.TraceInfo("Starting graphics engine process: {0} {1}", startInfo.FileName, startInfo.Arguments);
            return Process.Start(startInfo);
        }

        /// <summary>
        /// Sends the command to the helper process.
        /// </summary>
        public void ExecuteCommand(LantavoGffCommand gffCommand)
        {
            if (gffCommand == null) throw new ArgumentNullException(nameof(gffCommand));
            LantavoIpcCommandBase command;
            lock (this._syncRoot)
            {
                this.CurrentCommand = gffCommand;
                this._currentRequestId = Guid.NewGuid();
                command = CreateIpcCommand(gffCommand.CommandParameter, this._currentRequestId);
            }
            if (command == null)
            {
                this.Finish(false, new NotSupportedException("No graphics engine process command for " + gffCommand.CommandType));
                return;
            }
            try
            {
                this._server.SendCommand(command);
            }
            catch (Exception exc)
            {
                LantavoTracer.TraceException(exc);
                this.Finish(false, exc);
            }
        }

        private static LantavoIpcCommandBase CreateIpcCommand(LantavoGffCommandParameter parameter, Guid info)
        {
            // derived parameter types first
            if (parameter is LantavoGffCommandParameterSeparatorSheet) return new LantavoIpcCommandSeparatorSheet((LantavoGffCommandParameterSeparatorSheet)parameter, info);
            if (parameter is LantavoGffCommandParameterPrint) return new LantavoIpcCommandGffCallPrint((LantavoGffCommandParameterPrint)parameter, info);
            if (parameter is LantavoGffCommandParameterPreviewTiles) return new LantavoIpcCommandPreviewTile((LantavoGffCommandParameterPreviewTiles)parameter, info);
            if (parameter is LantavoGffCommandParameterPreview) return new LantavoIpcCommandPreview((LantavoGffCommandParameterPreview)parameter, info);
            if (parameter is LantavoGffCommandParameterHistogram) return new LantavoIpcCommandHistogram((LantavoGffCommandParameterHistogram)parameter, info);
            if (parameter is LantavoGffCommandParameterSizeDetect) return new LantavoIpcCommandSizeDetect((LantavoGffCommandParameterSizeDetect)parameter, info);
            if (parameter is LantavoGffCommandParameterScanProcessing) return new LantavoIpcCommandScanProcessing((LantavoGffCommandParameterScanProcessing)parameter, info);
            if (parameter is LantavoGffCommandParameterDither) return new LantavoIpcCommandDither((LantavoGffCommandParameterDither)parameter, info);
            if (parameter is LantavoGffCommandParameterMultipagePsSeparation) return new LantavoIpcCommandGffCallMultipagePs((LantavoGffCommandParameterMultipagePsSeparation)parameter, info);
            if (parameter is LantavoGffCommandParameterScan) return new LantavoIpcCommandScan((LantavoGffCommandParameterScan)parameter, info);
            if (parameter is LantavoGffCommandParameterScanner) return new LantavoIpcCommandScanner((LantavoGffCommandParameterScanner)parameter, info);
            return null;
        }

        private void Server_Connected(object sender, EventArgs e)
        {
            try
            {
                // the application's UseCheckGamutEx is the engine's UseCheckGamut2
                this._server.SendCommand(new LantavoIpcCommandInit(this.Id, BelriVoFactory.GraphicsEngineFolder, this._graphicsEngineDataPath,
                    this._graphicsEngineDebugPath, this._verbose, this._maximumTextRenderSize, this._useCheckGamutEx, this._initRequestId));
            }
            catch (Exception exc)
            {
                LantavoTracer.TraceException(exc);
                this.Fail();
            }
        }

        /// <summary>
        /// Replies of the helper process, in the order it sent them.
        /// </summary>
        private void Server_DataReceived(object sender, LantavoDataReceivedEventArgs e)
        {
            try
            {
                if (e.Command.Info == this._initRequestId)
                {
                    var initReply = e.Command as LantavoIpcReplyCommandFinished;
                    if (initReply != null && initReply.Success)
                    {
                        this.Initialized = true;
                        this.CoreInitialized.Raise(this, EventArgs.Empty);
                    }
                    else
                    {
                        LantavoTracer.TraceError("Graphics engine {0} could not be initialized: {1}", this.Id, (e.Command as LantavoIpcReplyError)?.Error);
                        this.Fail();
                    }
                    return;
                }

                LantavoGffCommandParameter parameter;
                lock (this._syncRoot)
                {
                    if (this.CurrentCommand == null || e.Command.Info != this._currentRequestId)
                    {
                        return;
                    }
                    parameter = this.CurrentCommand.CommandParameter;
                }
                this.HandleReply(parameter, e.Command);
            }
            catch (Exception exc)
            {
                LantavoTracer.TraceException(exc);
            }
        }

        private void HandleReply(LantavoGffCommandParameter parameter, LantavoIpcCommandBase reply)
        {
            var progress = reply as LantavoIpcReplyProgress;
            if (progress != null)
            {
                var args = new LantavoExecutingCommandProgressEventArgs(parameter, progress.Progress);
                parameter.ProgressEventHandler?.Invoke(this, args);
                if (args.DoInterrupt) this.Interrupt(reply.Info);
                return;
            }

            var dataInit = reply as LantavoIpcReplyGraphicsDataInit;
            if (dataInit != null)
            {
                var args = new LantavoExecutingCommandGraphicsDataInitEventArgs(parameter, dataInit.DataFormat);
                ((parameter as LantavoGffCommandParameterExtended)?.DataInitEventHandler ?? (parameter as LantavoGffCommandParameterScan)?.DataInitEventHandler)?.Invoke(this, args);
                return;
            }

            var data = reply as LantavoIpcReplyGraphicsData;
            if (data != null)
            {
                var args = new LantavoExecutingCommandGraphicsDataEventArgs(parameter, data.Data, data.EndOfData);
                ((parameter as LantavoGffCommandParameterExtended)?.DataReceivedEventHandler ?? (parameter as LantavoGffCommandParameterScan)?.DataReceivedEventHandler)?.Invoke(this, args);
                return;
            }

            var page = reply as LantavoIpcReplyMultipagePs;
            if (page != null)
            {
                var args = new LantavoExecutingCommandMultipagePsEventArgs(parameter, page.PageFilePath, page.PageIndex);
                (parameter as LantavoGffCommandParameterMultipagePsSeparation)?.PageSeparatedEventHandler?.Invoke(this, new LantavoMultipagePsEventArgs(page.PageFilePath, page.PageIndex));
                this.ExecutingCommandMultipagePs.Raise(this, args);
                if (args.DoInterrupt) this.Interrupt(reply.Info);
                return;
            }

            var costTracking = reply as LantavoIpcReplyCostTrackingData;
            if (costTracking != null)
            {
                (parameter as LantavoGffCommandParameterPrint)?.CostTrackingEventHandler?.Invoke(this, new LantavoExecutingCommandCostTrackingEventArgs(parameter, costTracking.CostTrackingData, costTracking.PrintObjectId));
                return;
            }

            var sizeDetect = parameter as LantavoGffCommandParameterSizeDetect;
            var pageDetail = reply as LantavoIpcReplyPageDetail;
            if (pageDetail != null)
            {
                sizeDetect?.SizeDetectPageFinishedEventHandler?.Invoke(this, new LantavoPageDetailDetectEventArgs(pageDetail.PageDetail, pageDetail.IndexWithinPageDetails, parameter.Tag));
                return;
            }

            var fileDetail = reply as LantavoIpcReplySizeDetect;
            if (fileDetail != null)
            {
                if (!fileDetail.Finished)
                {
                    sizeDetect?.SizeDetectInitEventHandler?.Invoke(this, new LantavoFileDetailDetectEventArgs(fileDetail.FileDetail, parameter.Tag, string.Empty));
                    return;
                }
                // the helper sends no "finished" reply for a size detection: this is its end
                parameter.LogFile = fileDetail.LogFile;
                sizeDetect?.SizeDetectFinishedEventHandler?.Invoke(this, new LantavoFileDetailDetectEventArgs(fileDetail.FileDetail, parameter.Tag, fileDetail.LogFile));
                this.Finish(true, fileDetail.FileDetail);
                return;
            }

            var status = reply as LantavoIpcReplyScannerStatus;
            if (status != null)
            {
                this.ScannerStatusReceived.Raise(this, new LantavoScannerStatusEventArgs(status.Status));
                this.Finish(true, status.Status);
                return;
            }

            var finished = reply as LantavoIpcReplyCommandFinished;
            if (finished != null)
            {
                parameter.LogFile = finished.LogFile;
                object result = (reply as LantavoIpcReplyHistogramFinished)?.Histogram ?? (object)(reply as LantavoIpcReplyPrintFinished)?.PrinterReturnInfo;
                this.Finish(finished.Success, result);
                return;
            }

            var error = reply as LantavoIpcReplyError;
            if (error != null)
            {
                this.Finish(false, error.Error);
            }
        }

        private void Interrupt(Guid requestId)
        {
            this._server.SendCommand(new LantavoIpcCommandInterruptGff(requestId));
        }

        /// <summary>
        /// Ends the current command; <see cref="CurrentCommand"/> is free again before the event is raised.
        /// </summary>
        private void Finish(bool success, object result)
        {
            LantavoGffCommand command;
            lock (this._syncRoot)
            {
                command = this.CurrentCommand;
                this.CurrentCommand = null;
                this._currentRequestId = Guid.Empty;
            }
            if (command == null)
            {
                return;
            }
            var args = new LantavoExecutingCommandEventArgs(command.CommandParameter, result);
            if (success)
            {
                this.ExecutingCommandFinished.Raise(this, args);
            }
            else
            {
                this.ExecutingCommandError.Raise(this, args);
            }
        }

        private void Server_PipeReadWriteError(object sender, LantavoIpcErrorEventArgs e)
        {
            LantavoTracer.TraceWarning("Pipe of graphics engine {0} failed: {1}", this.Id, e.Error);
            this.Fail();
        }

        private void Process_Exited(object sender, EventArgs e)
        {
            this.Fail();
        }

        /// <summary>
        /// The helper process is gone: the running command fails, then <see cref="CoreFailed"/> is raised once.
        /// </summary>
        private void Fail()
        {
            lock (this._syncRoot)
            {
                if (this._failed || this._disposed) return;
                this._failed = true;
            }
            this.Initialized = false;
            this.Finish(false, new IOException("The graphics engine process " + this.Id + " has stopped."));
            this.CoreFailed.Raise(this, EventArgs.Empty);
        }

        /// <summary>
        /// Closes the pipe, so that the helper process ends; it is killed if it does not.
        /// </summary>
        public void Dispose()
        {
            lock (this._syncRoot)
            {
                if (this._disposed) return;
                this._disposed = true;
            }
            this._server.Dispose();
            if (this._process != null)
            {
                try
                {
                    if (!this._process.WaitForExit(5000))
                    {
                        this._process.Kill();
                    }
                }
                catch (InvalidOperationException)
                {
                    // already gone
                }
                this._process.Dispose();
                this._process = null;
            }
            GC.SuppressFinalize(this);
        }
    }
}
