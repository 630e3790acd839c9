/*
 * Hosts a graphics engine core for a client at the other end of a named pipe. Each incoming IPC
 * command is matched by type and handed, on its own task, to a Start method. That method builds an
 * engine command parameter, runs the engine call and answers over the same pipe. While a call
 * runs, progress, data and detail callbacks send intermediate replies tagged with the request id
 * stored by DoStartGffCommand, and a finishing or error reply follows when the call ends. An init
 * command must come first, because it creates the core the other handlers use; the parameters are
 * marshaled for remoting, and this object sponsors their leases while they are current.
 */
using System;
using System.Linq;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Lifetime;
using System.Threading;
using System.Threading.Tasks;
using De.DorraRo;
using De.DorraRo.Model;
using De.Lantavo.GraphicsEngine;
using De.Lantavo.GraphicsEngine.ManagedCore;

namespace De.Lantavo.Ipc
{
    /// <summary>
    /// IPC implementation of the graphics engine.
    /// </summary>
    class ZendaZa : MarshalByRefObject, ISponsor, IDisposable
    {
        #region private members

        /// <summary>
        /// Name prefix for named pipes.
        /// </summary>
        private readonly string _gffPipeAndAppDomainNamePrefix;

        /// <summary>
        /// The client.
        /// </summary>
        private readonly LantavoIpcClient _client;

        /// <summary>
        /// The graphics engine core.
        /// </summary>
        private ILantavoGraphicsEngineCore _gffCore;

        /// <summary>
        /// The request id of the currently running command.
        /// </summary>
        private Guid _currentRequestId;

        /// <summary>
        /// The current parameter.
        /// </summary>
        private LantavoGffCommandParameter _currentCommandParameter;

        /// <summary>
        /// Latest scanner status.
        /// </summary>
        private LantavoScannerStatus _currentScannerStatus;

        /// <summary>
        /// Set by Dispose and checked by Client_DataReceived, so commands that arrive after
        /// disposal are dropped instead of being dispatched to a disposed client or engine core.
        /// </summary>
        private bool _disposed;

        #endregion

        #region constructors and destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ZendaZa" /> class.
        /// </summary>
        /// <param name="gffPipeAndAppDomainNamePrefix">The gff pipe and application domain name prefix.</param>
        /// <param name="pipeId">The pipe id.</param>
        [LantavoTraceEntryExit]
        public ZendaZa(string gffPipeAndAppDomainNamePrefix, string pipeId)
        {
            // The prefix is only stored here. CreateGraphicsEngine later hands it to the engine
            // factory together with the init command's id.
            _gffPipeAndAppDomainNamePrefix = gffPipeAndAppDomainNamePrefix;
            // One client per pipe id; every reply and every intermediate callback in this class
            // goes back through this instance.
            _client = new LantavoIpcClient(pipeId);
            // All three handlers are attached before the listening thread starts at the end of the
            // constructor, so even the first message or an early connection failure already has a
            // subscriber.
            _client.DataReceived += Client_DataReceived;
            _client.PipeReadWriteError += Client_PipeReadWriteError;
            _client.ConnectionFailed += Client_ConnectionFailed;
            // Starts as an empty status, so a Status request answered before the engine reports
            // anything returns an object rather than null.
            _currentScannerStatus = new LantavoScannerStatus();
            // Must stay last: once listening begins, Client_DataReceived can run on other threads
            // and read the fields set above.
            _client.StartListeningThread();
        }

        #endregion

        #region private methods

        /// <summary>
        /// Handles the DataReceived event of the _client control.
        /// </summary>
        /// <param name="Sender">The Sender.</param>
        /// <param name="e">The e.</param>
        [LantavoTraceEntryExit]
        void Client_DataReceived(object Sender, LantavoDataReceivedEventArgs e)
        {
            // Disposal does not detach this handler, so late events can still arrive; this check
            // drops them before any task is queued.
            if (_disposed)
            {
                return;
            }

            // start using a new task, because the execution of the tasks is allowed to be more than 300ms,
            // but the delegate for the events has to be finished in under 200ms (to many events are rising and the sum is exceeding the limit)
            Task.Run(() =>
            {
                // Exceptions thrown inside the task are caught below and only traced. A handler
                // that lets an exception escape therefore sends no reply, unless its own finally
                // block already sent one.
                try
                {
                    LantavoIpcCommandInit commandInit;
                    LantavoIpcCommandInterruptGff commandGffInterrupt;
                    LantavoIpcCommandPreview commandPreview;
                    LantavoIpcCommandPreviewTile commandPreviewTile;
                    LantavoIpcCommandSizeDetect commandSizeDetect;
                    LantavoIpcCommandScanProcessing commandScanProcessing;
                    LantavoIpcCommandDither commandDither;
                    LantavoIpcCommandGffCallMultipagePs commandGffCallMultipagePs;
                    LantavoIpcCommandSeparatorSheet commandGffCallSeparatorSheet;
                    LantavoIpcCommandGffCallPrint commandGffCallPrint;
                    LantavoIpcCommandScan commandGffCallScan;
                    LantavoIpcCommandScanner commandGffCallScanner;
                    LantavoIpcCommandHistogram commandHistogram;

                    // Tests the command against each type in turn and dispatches to the first
                    // match; a command of none of these types is ignored without any reply.
                    // Because each message gets its own task, two commands can run at once and
                    // share _currentRequestId and _currentCommandParameter.
                    if ((commandInit = e.Command as LantavoIpcCommandInit) != null)
                    {
                        this.CreateGraphicsEngine(commandInit);
                    }
                    else if ((commandGffInterrupt = e.Command as LantavoIpcCommandInterruptGff) != null)
                    {
                        // The interrupt is dispatched on its own task like every other command, so
                        // it can reach the engine while a long call is still running on another
                        // task.
                        this.InterruptGffCall(commandGffInterrupt);
                    }
                    else if ((commandSizeDetect = e.Command as LantavoIpcCommandSizeDetect) != null)
                    {
                        this.StartFileSizeDetection(commandSizeDetect);
                    }
                    else if ((commandPreview = e.Command as LantavoIpcCommandPreview) != null)
                    {
                        // The two StartPreviewCreation overloads are chosen by the static type of
                        // the matched variable: this one makes a single preview, and the next one
                        // makes tiles.
                        this.StartPreviewCreation(commandPreview);
                    }
                    else if ((commandPreviewTile = e.Command as LantavoIpcCommandPreviewTile) != null)
                    {
                        this.StartPreviewCreation(commandPreviewTile);
                    }
                    else if ((commandHistogram = e.Command as LantavoIpcCommandHistogram) != null)
                    {
                        this.StartHistogramCalculation(commandHistogram);
                    }
                    else if ((commandScanProcessing = e.Command as LantavoIpcCommandScanProcessing) != null)
                    {
                        this.StartScanProcessing(commandScanProcessing);
                    }
                    else if ((commandDither = e.Command as LantavoIpcCommandDither) != null)
                    {
                        this.StartDithering(commandDither);
                    }
                    else if ((commandGffCallMultipagePs = e.Command as LantavoIpcCommandGffCallMultipagePs) != null)
                    {
                        this.StartGffCallMultipagePs(commandGffCallMultipagePs);
                    }
                    else if ((commandGffCallSeparatorSheet = e.Command as LantavoIpcCommandSeparatorSheet) != null)
                    {
                        this.StartGffCallSeparatorSheet(commandGffCallSeparatorSheet);
                    }
                    else if ((commandGffCallPrint = e.Command as LantavoIpcCommandGffCallPrint) != null)
                    {
                        this.StartGffCallPrint(commandGffCallPrint);
                    }
                    else if ((commandGffCallScanner = e.Command as LantavoIpcCommandScanner) != null)
                    {
                        this.StartGffCallScannerCommand(commandGffCallScanner);
                    }
                    else if ((commandGffCallScan = e.Command as LantavoIpcCommandScan) != null)
                    {
                        this.StartGffCallScan(commandGffCallScan);
                    }
                }
                catch (Exception exc)
                {
                    LantavoTracer.TraceException(exc);
                }
            });
        }

        /// <summary>
        /// Handles the PipeReadWriteError event of the _client control.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="LantavoIpcErrorEventArgs"/> instance containing the event data.</param>
        private void Client_PipeReadWriteError(object sender, LantavoIpcErrorEventArgs e)
        {
            try
            {
                // A null error marks a read/write failure without an exception, which the trace
                // message treats as expected during a system restart or shutdown, so only a
                // warning is written.
                if (e.Error != null)
                {
                    LantavoTracer.TraceException(e.Error, "PipeReadWriteError occurred.");
                }
                else
                {
                    LantavoTracer.TraceWarning("A PipeReadWriteError occurred. This is expected behavior in case the system is restarting or shutting down.");
                }

                // Either way the host can no longer talk to its client, so the application's
                // message loops are told to end.
                System.Windows.Forms.Application.Exit();
            }
            catch (Exception exc)
            {
                LantavoTracer.TraceException(exc);
            }
        }

        /// <summary>
        /// Handles the ConnectionFailed event of the _client control.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="LantavoIpcErrorEventArgs"/> instance containing the event data.</param>
        private void Client_ConnectionFailed(object sender, LantavoIpcErrorEventArgs e)
        {
            try
            {
                // Unlike the read/write case, a failed connection is always traced as an exception
                // before the application is asked to exit.
                LantavoTracer.TraceException(e.Error, "ConnectionFailed occurred.");
                System.Windows.Forms.Application.Exit();
            }
            catch (Exception exc)
            {
                LantavoTracer.TraceException(exc);
            }
        }

        /// <summary>
        /// Progress callback to send the progress of current GFF-call to the client.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event args.</param>
        private void ProgressCallback(object sender, LantavoExecutingCommandProgressEventArgs e)
        {
            try
            {
                // Progress is tagged with the request id of the command started most recently, not
                // an id carried by the event, so with overlapping commands it carries the newer
                // id. The catch keeps a failed send from propagating back into the engine call
                // that raised the callback.
                _client.SendCommand(new LantavoIpcReplyProgress(e.Progress, _currentRequestId));
            }
            catch (Exception exc)
            {
                LantavoTracer.TraceException(exc);
            }
        }

        /// <summary>
        /// Callback if intermediate PS-Data was created.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event args.</param>
        private void MultipagePsCallback(object sender, LantavoMultipagePsEventArgs e)
        {
            try
            {
                // One reply per intermediate page file, carrying its path and page index, so the
                // client can pick up pages while the multipage call is still running.
                _client.SendCommand(new LantavoIpcReplyMultipagePs(e.PageFilePath, e.PageIndex, _currentRequestId));
            }
            catch (Exception exc)
            {
                LantavoTracer.TraceException(exc);
            }
        }

        /// <summary>
        /// Callback if intermediate data is available.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event args.</param>
        private void DataReceivedCallback(object sender, LantavoGraphicDataReceivedEventArgs e)
        {
            try
            {
                // Graphic data arrives in pieces; EndOfData is passed through so the client can
                // tell when the last piece for the current request has been sent.
                _client.SendCommand(new LantavoIpcReplyGraphicsData(e.Data, e.EndOfData, _currentRequestId));
            }
            catch (Exception exc)
            {
                LantavoTracer.TraceException(exc);
            }
        }

        /// <summary>
        /// Callback if intermediate data init is available.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event args.</param>
        private void DataInitCallback(object sender, LantavoGraphicDataInitEventArgs e)
        {
            try
            {
                // Forwards the data format announced by the engine for the current request. Scans
                // and single-page previews pass this callback together with DataReceivedCallback.
                _client.SendCommand(new LantavoIpcReplyGraphicsDataInit(e.DataFormat, _currentRequestId));
            }
            catch (Exception exc)
            {
                LantavoTracer.TraceException(exc);
            }
        }

        /// <summary>
        /// Initialize detect.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event args.</param>
        [LantavoTraceEntryExit]
        private void SizeDetectInit(object sender, LantavoFileDetailDetectEventArgs e)
        {
            try
            {
                // Uses the same reply type as SizeDetectFinished, but with finished set to false
                // and an empty log file, so the client can tell this partial result from the final
                // one.
                _client.SendCommand(new LantavoIpcReplySizeDetect(e.FileDetail, false, _currentRequestId, string.Empty));
            }
            catch (Exception exc)
            {
                LantavoTracer.TraceException(exc);
            }
        }

        /// <summary>
        /// Detect complete.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event args.</param>
        [LantavoTraceEntryExit]
        private void SizeDetectFinished(object sender, LantavoFileDetailDetectEventArgs e)
        {
            try
            {
                // The final size-detect reply, with finished true and the engine's log file.
                // StartFileSizeDetection sends no separate finished reply, so on success this is
                // the only completion signal.
                _client.SendCommand(new LantavoIpcReplySizeDetect(e.FileDetail, true, _currentRequestId, e.LogFile));
            }
            catch (Exception exc)
            {
                LantavoTracer.TraceException(exc);
            }
        }

        /// <summary>
        /// Detect complete.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event args.</param>
        [LantavoTraceEntryExit]
        private void PageDetectFinished(object sender, LantavoPageDetailDetectEventArgs e)
        {
            try
            {
                // Sent for each page detail together with its index within the page details, so
                // the client can place results that arrive one at a time.
                _client.SendCommand(new LantavoIpcReplyPageDetail(e.PageDetail, e.IndexWithinPageDetails, _currentRequestId));
            }
            catch (Exception exc)
            {
                LantavoTracer.TraceException(exc);
            }
        }

        /// <summary>
        /// Cost tracking data available.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event args.</param>
        [LantavoTraceEntryExit]
        private void CostTrackingDataAvailable(object sender, LantavoCostTrackingEventArgs e)
        {
            try
            {
                // Cost data carries the id of the print object it belongs to; only
                // StartGffCallPrint passes this callback to the engine.
                _client.SendCommand(new LantavoIpcReplyCostTrackingData(e.CostTrackingData, e.PrintObjectId, _currentRequestId));
            }
            catch (Exception exc)
            {
                LantavoTracer.TraceException(exc);
            }
        }

        /// <summary>
        /// Store the request id of the gff command.
        /// </summary>
        /// <param name="command">The command being started.</param>
        private void DoStartGffCommand(LantavoIpcCommandBase command)
        {
            // Every Start method calls this before building its parameter, so all later callbacks
            // and the final reply of that call use this id. The field is shared, so it holds the
            // id of whichever command started last. CreateGraphicsEngine and InterruptGffCall do
            // not call it and leave the id unchanged.
            _currentRequestId = command.Info;
        }

        /// <summary>
        /// Create a new instance of GFF
        /// </summary>
        /// <param name="commandInit">the GFF IPC init command.</param>
        [LantavoTraceEntryExit]
        private void CreateGraphicsEngine(LantavoIpcCommandInit commandInit)
        {
            // The settings below are static, so they apply process-wide to every later engine
            // call. They are set before the core is created, so the new core already sees them. A
            // second init command overwrites them and replaces _gffCore.
            try
            {
                // Set Static Members from Client to Host
                LantavoPsSetting.TextAlphaBits = commandInit.TextAlphaBits;
                LantavoPsSetting.GraphicsAlphaBits = commandInit.GraphicsAlphaBits;
                LantavoPsSetting.AlignToPixels = commandInit.AlignToPixels;
                LantavoPsSetting.MinimumLineWidthMode = commandInit.MinimumLineWidthMode;
                LantavoPsSetting.SuppressDelayBind = commandInit.SuppressDelayBind;
                LantavoGraphicsEngineParameterConverter.MaximumTextRenderSize = commandInit.MaximumTextRenderSize;
                LantavoGraphicsEngineParameterConverter.UseCheckGamut2 = commandInit.UseCheckGamut2;

                // The factory receives the engine, data and debug paths and the verbose mode from
                // the client, and builds the core from the stored prefix plus the init command's
                // id.
                var gffFactory = new BelriVo(
                    commandInit.GraphicsEnginePath,
                    commandInit.GraphicsEngineDataPath,
                    commandInit.GraphicsEngineDebugPath, commandInit.VerboseMode);
                _gffCore = gffFactory.CreateGraphicsEngineCoreInstance(_gffPipeAndAppDomainNamePrefix, commandInit.Id);

                // register scanner listener (note that currently at max 1 scanner can be connected to each GFF-instance)
                _gffCore.ScannerStatusReceived += GffCore_ScannerStatusReceived;

                // Replies with the init command's own Info rather than _currentRequestId, because
                // init never goes through DoStartGffCommand.
                _client.SendCommand(new LantavoIpcReplyCommandFinished(true, string.Empty, commandInit.Info));
            }
            catch (Exception exc)
            {
                LantavoTracer.TraceError("GFF initialization failed:");
                LantavoTracer.TraceException(exc);
                // Any failure, including one in the static setters or the factory, is answered
                // with an error reply instead of a finished reply.
                _client.SendCommand(new LantavoIpcReplyError(exc, commandInit.Info));
            }
        }


        /// <summary>
        /// Runs requested file size detection.
        /// </summary>
        /// <param name="commandSizeDetect">Detection parameters.</param>
        [LantavoTraceEntryExit]
        private void StartFileSizeDetection(LantavoIpcCommandSizeDetect commandSizeDetect)
        {
            // The busy check only traces a warning and does not stop the new command. The new
            // command goes on to overwrite the shared request id and command parameter.
            if (_currentCommandParameter != null)
            {
                LantavoTracer.TraceWarning("Currently already inside a gff-call!");
            }

            try
            {
                this.DoStartGffCommand(commandSizeDetect);

                // Low priority, like the print, scan and multipage calls; preview, histogram, scan
                // processing and dithering use normal priority.
                var gffCommandParameter = new LantavoGffCommandParameterSizeDetect(LantavoGffCommandPriority.Low, commandSizeDetect.InputFile, commandSizeDetect.DoExtendedDetection, commandSizeDetect.DoDetectColor, commandSizeDetect.Info, null, null, null);
                // Marshals the parameter and makes this object its lease sponsor; Renewal keeps
                // the lease alive only while the parameter is still _currentCommandParameter.
                RegisterCurrentCommandParameter(gffCommandParameter);

                // Results come back only through the three callbacks, which send the partial size
                // reply, the per-page details and the final size reply.
                _gffCore.GetFileDetail(gffCommandParameter, SizeDetectInit, SizeDetectFinished, PageDetectFinished);
            }
            catch (Exception exc)
            {
                // Unlike the other Start methods, this catch takes any exception and answers with
                // an error reply tagged with the command's own Info.
                LantavoTracer.TraceInfo("GFF size detect failed");
                _client.SendCommand(new LantavoIpcReplyError(exc, commandSizeDetect.Info));
            }
            finally
            {
                // Clearing the field ends lease renewal for this parameter: on its next renewal
                // request, Renewal no longer matches it and returns zero.
                _currentCommandParameter = null;
            }
        }

        /// <summary>
        /// Runs the requested GFF-call interrupt.
        /// </summary>
        /// <param name="commandGffInterrupt">gff interrupt parameter.</param>
        [LantavoTraceEntryExit]
        void InterruptGffCall(LantavoIpcCommandInterruptGff commandGffInterrupt)
        {
            // Only an interrupt whose Info matches the most recently started request stops the
            // engine. One for an older or unknown request is ignored and gets no reply.
            if (commandGffInterrupt.Info == _currentRequestId)
            {
                _gffCore.InterruptCurrentAction();
            }
        }


        /// <summary>
        /// Runs the requested GFF call prepare for printing.
        /// </summary>
        /// <param name="commandGffCallPrint">print parameter.</param>
        [LantavoTraceEntryExit]
        private void StartGffCallPrint(LantavoIpcCommandGffCallPrint commandGffCallPrint)
        {
            if (_currentCommandParameter != null)
            {
                LantavoTracer.TraceWarning("Currently already inside a gff-call!");
            }

            bool success = false;
            // Declared outside the try so finally can read the log file from it; it is still null
            // if construction threw.
            LantavoGffCommandParameterPrint gffCommandParameter = null;
            LantavoPrinterReturnInfo result = null;

            try
            {
                DoStartGffCommand(commandGffCallPrint);
                gffCommandParameter = new LantavoGffCommandParameterPrint(
                    LantavoGffCommandPriority.Low,
                    commandGffCallPrint.Printer,
                    commandGffCallPrint.PrintTask,
                    commandGffCallPrint.AddDebugBorderline,
                    commandGffCallPrint.PrintModeSetup,
                    null,
                    null, null);
                RegisterCurrentCommandParameter(gffCommandParameter);
                // Returns the printer result and passes the cost tracking and progress callbacks,
                // so cost data and progress reach the client during the run.
                result = _gffCore.RunGraphicsEnginePrint(gffCommandParameter, CostTrackingDataAvailable, ProgressCallback);
                success = true;
            }
            catch (LantavoGffCallFailedException)
            {
                // do nothing, it is already writen to result
                success = false;
            }
            finally
            {
                // The finished reply is sent from finally, so the client gets one for a failed
                // call too. After a call failure it carries success false and a null result. After
                // any other exception it is sent before that exception continues to the
                // dispatcher's catch. The null-conditional covers a parameter whose construction
                // threw.
                LantavoTracer.TraceInfo("GFF print ended with state {0}", success);
                _client.SendCommand(new LantavoIpcReplyPrintFinished(result, success, gffCommandParameter?.LogFile, _currentRequestId));
                _currentCommandParameter = null;
            }

        }

        /// <summary>
        /// Runs the requested GFF call separator sheet.
        /// </summary>
        /// <param name="commandGffCallSeparatorSheet">GFF call separator sheet parameter.</param>
        [LantavoTraceEntryExit]
        private void StartGffCallSeparatorSheet(LantavoIpcCommandSeparatorSheet commandGffCallSeparatorSheet)
        {
            if (_currentCommandParameter != null)
            {
                LantavoTracer.TraceWarning("Currently already inside a gff-call!");
            }

            bool success = false;
            LantavoGffCommandParameterSeparatorSheet gffCommandParameter = null;

            try
            {
                DoStartGffCommand(commandGffCallSeparatorSheet);
                gffCommandParameter = new LantavoGffCommandParameterSeparatorSheet(
                    LantavoGffCommandPriority.Low,
                    commandGffCallSeparatorSheet.Printer,
                    commandGffCallSeparatorSheet.PrintTask,
                    commandGffCallSeparatorSheet.Text,
                    commandGffCallSeparatorSheet.Height,
                    commandGffCallSeparatorSheet.PrintModeSetup, null,
                    null);
                RegisterCurrentCommandParameter(gffCommandParameter);
                // Reports only progress and returns nothing, so the finished reply carries just
                // the success flag and the log file.
                _gffCore.RunGraphicsEngineSeparatorSheet(gffCommandParameter, ProgressCallback);
                success = true;
            }
            catch (LantavoGffCallFailedException)
            {
                // do nothing, it is already writen to success
                success = false;
            }
            finally
            {
                LantavoTracer.TraceInfo("GFF separator sheet ended with state {0}", success);
                // As with print, this reply is sent from finally, with success false after a call
                // failure.
                _client.SendCommand(new LantavoIpcReplyCommandFinished(success, gffCommandParameter?.LogFile, _currentRequestId));
                _currentCommandParameter = null;
            }
        }

        /// <summary>
        /// Runs the requested GFF call scan.
        /// </summary>
        /// <param name="commandGffCallScan">GFF call scan parameter.</param>
        [LantavoTraceEntryExit]
        private void StartGffCallScan(LantavoIpcCommandScan commandGffCallScan)
        {
            if (_currentCommandParameter != null)
            {
                LantavoTracer.TraceWarning("Currently already inside a gff-call!");
            }

            bool success = false;
            LantavoGffCommandParameterScan gffCommandParameter = null;

            try
            {
                DoStartGffCommand(commandGffCallScan);
                gffCommandParameter = new LantavoGffCommandParameterScan(
                    LantavoGffCommandPriority.Low, 
                    commandGffCallScan.ScanParameter,
                    commandGffCallScan.ScannerInfo,
                    commandGffCallScan.OutputFileName,
                    null, 
                    null, null, null,
                    commandGffCallScan.IsMainScan,
                    commandGffCallScan.IsFollowUpScan);
                RegisterCurrentCommandParameter(gffCommandParameter);
                // Scan data streams to the client through the data and data-init callbacks, while
                // progress is reported separately.
                _gffCore.RunGraphicsEngineScan(gffCommandParameter, ProgressCallback, DataReceivedCallback, DataInitCallback);
                success = true;
            }
            catch (LantavoGffCallFailedException)
            {
                // do nothing, it is already writen to success
                success = false;
            }
            finally
            {
                LantavoTracer.TraceInfo("GFF scan ended with state {0}", success);
                // Sent only after RunGraphicsEngineScan returns or throws, so it follows every
                // data reply the call produced.
                _client.SendCommand(new LantavoIpcReplyCommandFinished(success, gffCommandParameter?.LogFile, _currentRequestId));
                _currentCommandParameter = null;
            }
        }

        /// <summary>
        /// Runs the requested GFF call scanner command.
        /// </summary>
        /// <param name="commandScanner">GFF call scanner command parameter.</param>
        [LantavoTraceEntryExit]
        private void StartGffCallScannerCommand(LantavoIpcCommandScanner commandScanner)
        {
            if (_currentCommandParameter != null)
            {
                LantavoTracer.TraceWarning("Currently already inside a gff-call!");
            }

            // Starts as true, unlike the other Start methods, because the switch decides failure
            // itself. Only the default case and the call failure catch set it to false.
            bool success = true;
            LantavoIpcCommandBase resp = null;

            try
            {
                DoStartGffCommand(commandScanner);
                // Most commands have two enum names that share one branch; for example, Stop and
                // StopScanner both call RunStopScanner. LightNormalization has a single name.
                switch (commandScanner.ScannerCommand)
                {
                    case LantavoScannerCommand.Init:
                    case LantavoScannerCommand.InitScanner:
                        _gffCore.RunInitScanner(commandScanner.ScannerInfo);
                        // Each engine scanner call that returns without throwing is answered with
                        // a finished reply tagged with the current request id.
                        resp = new LantavoIpcReplyCommandFinished(true, string.Empty, _currentRequestId);
                        break;
                    case LantavoScannerCommand.Update:
                    case LantavoScannerCommand.SetScannerWidthDetection:
                        _gffCore.RunUpdateScanner(commandScanner.ScannerInfo, commandScanner.AdditionalJobParameter);
                        resp = new LantavoIpcReplyCommandFinished(true, string.Empty, _currentRequestId);
                        break;
                    case LantavoScannerCommand.Stop:
                    case LantavoScannerCommand.StopScanner:
                        _gffCore.RunStopScanner();
                        resp = new LantavoIpcReplyCommandFinished(true, string.Empty, _currentRequestId);
                        break;
                    case LantavoScannerCommand.Reset:
                    case LantavoScannerCommand.ResetScanner:
                        _gffCore.RunResetScanner();
                        resp = new LantavoIpcReplyCommandFinished(true, string.Empty, _currentRequestId);
                        break;
                    case LantavoScannerCommand.LightNormalization:
                        _gffCore.RunLightNormalization();
                        resp = new LantavoIpcReplyCommandFinished(true, string.Empty, _currentRequestId);
                        break;
                    case LantavoScannerCommand.Status:
                    case LantavoScannerCommand.ReadScannerStatus:
                        // Status does not query the engine. It returns the last status cached by
                        // GffCore_ScannerStatusReceived, or the empty initial status if none has
                        // arrived yet.
                        resp = new LantavoIpcReplyScannerStatus(_currentScannerStatus, _currentRequestId);
                        break;
                    default:
                        // An unknown command still gets a reply, with success false, rather than
                        // being dropped.
                        success = false;
                        resp = new LantavoIpcReplyCommandFinished(false, string.Empty, _currentRequestId);
                        LantavoTracer.TraceError("Undefined scanner command {0}", commandScanner.ScannerCommand);
                        break;
                }
            }
            catch (LantavoGffCallFailedException)
            {
                // do nothin, it is already writen to success
                success = false;
                resp = new LantavoIpcReplyCommandFinished(false, string.Empty, _currentRequestId);
            }
            finally
            {
                LantavoTracer.TraceInfo("GFF scanner command ended with state {0}", success);
                // resp is null only if an exception other than the call failure was thrown before
                // a branch set it. The fallback then still sends a failed reply before that
                // exception reaches the dispatcher's catch.
                _client.SendCommand(resp ?? new LantavoIpcReplyCommandFinished(false, string.Empty, _currentRequestId));
                _currentCommandParameter = null;
            }
        }

        /// <summary>
        /// Runs the requested GFF call multi-page PS.
        /// </summary>
        /// <param name="commandGffCall">GFF call multi-page PS parameter.</param>
        [LantavoTraceEntryExit]
        private void StartGffCallMultipagePs(LantavoIpcCommandGffCallMultipagePs commandGffCall)
        {
            if (_currentCommandParameter != null)
            {
                LantavoTracer.TraceWarning("Currently already inside a gff-call!");
            }

            bool success = false;
            LantavoGffCommandParameterMultipagePsSeparation gffCommandParameter = null;

            try
            {
                this.DoStartGffCommand(commandGffCall);
                // The print object and ICC setting are stored in the parameter and read back from
                // it for the engine call below.
                gffCommandParameter = new LantavoGffCommandParameterMultipagePsSeparation(LantavoGffCommandPriority.Low, commandGffCall.PrintObject, commandGffCall.IccSetting, null);
                RegisterCurrentCommandParameter(gffCommandParameter);

                // Each intermediate page is announced through MultipagePsCallback while the call
                // runs, alongside progress through ProgressCallback.
                _gffCore.RunGraphicsEngineCallMultipagePs(gffCommandParameter.PrintObject, gffCommandParameter.IccSetting, gffCommandParameter, ProgressCallback, MultipagePsCallback);
                success = true;
            }
            catch (LantavoGffCallFailedException)
            {
                // do nothing, it is already writen to success
                success = false;
            }
            finally
            {
                LantavoTracer.TraceInfo("GFF call ended with state {0}", success);
                // Sent only after RunGraphicsEngineCallMultipagePs returns or throws, so it
                // follows every page reply of the call.
                _client.SendCommand(new LantavoIpcReplyCommandFinished(success, gffCommandParameter?.LogFile, _currentRequestId));
                _currentCommandParameter = null;
            }
        }

        /// <summary>
        /// Start histogram calculation.
        /// </summary>
        /// <param name="commandHistogram">Parameters for generating histogram.</param>
        [LantavoTraceEntryExit]
        private void StartHistogramCalculation(LantavoIpcCommandHistogram commandHistogram)
        {
            if (_currentCommandParameter != null)
            {
                LantavoTracer.TraceWarning("Currently already inside a gff-call!");
            }

            try
            {
                DoStartGffCommand(commandHistogram);
                // Uses normal priority and hands ProgressCallback to the parameter as well as
                // passing it to CreateHistogram.
                var gffCommandParameter = new LantavoGffCommandParameterHistogram(LantavoGffCommandPriority.Normal, commandHistogram.InputFile, commandHistogram.FileType, commandHistogram.ImageDataFormat, commandHistogram.PageIndex, commandHistogram.Rectangle, commandHistogram.Info, commandHistogram.Resolution, commandHistogram.ColorSpace, commandHistogram.IccContainer, ProgressCallback);
                RegisterCurrentCommandParameter(gffCommandParameter);

                LantavoHistogram lantavoHistogram = _gffCore.CreateHistogram(gffCommandParameter, ProgressCallback);

                // The histogram itself travels in the finished reply, so success is fixed to true
                // here; failures take the error path instead.
                _client.SendCommand(new LantavoIpcReplyHistogramFinished(lantavoHistogram, true, gffCommandParameter.LogFile, _currentRequestId));
            }
            catch (LantavoGffCallFailedException exc)
            {
                LantavoTracer.TraceInfo("GFF histogram creation failed");
                // Only the call failure exception is caught here. Any other exception sends
                // neither reply and is traced by the dispatcher after finally has cleared the
                // parameter.
                _client.SendCommand(new LantavoIpcReplyError(exc, _currentRequestId));
            }
            finally
            {
                _currentCommandParameter = null;
            }
        }

        /// <summary>
        /// Start GFF Preview creation.
        /// </summary>
        /// <param name="commandPreview">Parameters for the preview.</param>
        [LantavoTraceEntryExit]
        private void StartPreviewCreation(LantavoIpcCommandPreviewTile commandPreview)
        {
            if (_currentCommandParameter != null)
            {
                LantavoTracer.TraceWarning("Currently already inside a gff-call!");
            }

            try
            {
                DoStartGffCommand(commandPreview);
                var gffCommandParameter = new LantavoGffCommandParameterPreviewTiles(LantavoGffCommandPriority.Normal, commandPreview.InputFile, commandPreview.FileType, commandPreview.ColorSpace, commandPreview.ImageDataFormat, commandPreview.PageIndex, commandPreview.Rectangle, commandPreview.Info, commandPreview.PreviewWidth, commandPreview.PreviewHeight, commandPreview.Tiles, commandPreview.Resolution, ProgressCallback, commandPreview.OutputResolution, commandPreview.HpglSetting, commandPreview.PsSetting, commandPreview.FileFormatSetting, commandPreview.StampSetting, commandPreview.StampExtraOffset, commandPreview.ColorMode, commandPreview.ScanPassCache, commandPreview.IccContainer, commandPreview.ScanQualitySetting, commandPreview.PrintQualitySetting, commandPreview.OutputSizeToCurrentSizeRatio, commandPreview.Scaling)
                {
                };
                RegisterCurrentCommandParameter(gffCommandParameter);
                // Unlike the single preview, the tiled variant passes no data callbacks; only
                // progress is reported while CreatePreviewByFile runs.
                _gffCore.CreatePreviewByFile(gffCommandParameter, ProgressCallback);
                // Success is answered with the command's Info, while the error path uses
                // _currentRequestId. The two are equal unless another command started in between.
                _client.SendCommand(new LantavoIpcReplyCommandFinished(true, gffCommandParameter.LogFile, commandPreview.Info));
            }
            catch (LantavoGffCallFailedException exc)
            {
                LantavoTracer.TraceInfo("GFF preview creation failed");
                _client.SendCommand(new LantavoIpcReplyError(exc, _currentRequestId));
            }
            finally
            {
                _currentCommandParameter = null;
            }
        }


        /// <summary>
        /// Start GFF Preview creation.
        /// </summary>
        /// <param name="commandPreview">Parameters for the preview.</param>
        [LantavoTraceEntryExit]
        private void StartPreviewCreation(LantavoIpcCommandPreview commandPreview)
        {
            if (_currentCommandParameter != null)
            {
                LantavoTracer.TraceWarning("Currently already inside a gff-call!");
            }

            try
            {
                DoStartGffCommand(commandPreview);
                var gffCommandParameter = new LantavoGffCommandParameterPreview(LantavoGffCommandPriority.Normal, commandPreview.InputFile, commandPreview.FileType, commandPreview.ImageDataFormat, commandPreview.PageIndex, commandPreview.Rectangle, commandPreview.Info, commandPreview.PreviewWidth, commandPreview.PreviewHeight, commandPreview.OutputFile, commandPreview.Resolution, ProgressCallback);
                RegisterCurrentCommandParameter(gffCommandParameter);
                // Besides the parameter, the call gets DataWidth and the data and data-init
                // callbacks, so graphic data is sent to the client while the preview is made.
                _gffCore.CreatePreviewByFile(gffCommandParameter, ProgressCallback, commandPreview.DataWidth, DataReceivedCallback, DataInitCallback);
                _client.SendCommand(new LantavoIpcReplyCommandFinished(true, gffCommandParameter.LogFile, commandPreview.Info));
            }
            catch (LantavoGffCallFailedException exc)
            {
                LantavoTracer.TraceInfo("GFF preview creation failed");
                _client.SendCommand(new LantavoIpcReplyError(exc, _currentRequestId));
            }
            finally
            {
                _currentCommandParameter = null;
            }
        }

        /// <summary>
        /// Start GFF scan processing.
        /// </summary>
        /// <param name="commandScan">Scan parameters.</param>
        [LantavoTraceEntryExit]
        private void StartScanProcessing(LantavoIpcCommandScanProcessing commandScan)
        {
            if (_currentCommandParameter != null)
            {
                LantavoTracer.TraceWarning("Currently already inside a gff-call!");
            }

            try
            {
                DoStartGffCommand(commandScan);
                var gffCommandParameter = new LantavoGffCommandParameterScanProcessing(LantavoGffCommandPriority.Normal, commandScan.InputFile, commandScan.JobFile, commandScan.OutputFile, commandScan.ExtractedIccProfileFileName, commandScan.StampSetting, commandScan.DoDemoStamp, commandScan.AdditionalBorder, commandScan.DoAppend, null, ProgressCallback);
                RegisterCurrentCommandParameter(gffCommandParameter);

                // Post-processing reports only progress; the client's finished reply carries just
                // success and the parameter's log file.
                _gffCore.DoScanPostProcessing(gffCommandParameter, ProgressCallback);

                // Tagged with the command's own Info rather than the shared request id.
                _client.SendCommand(new LantavoIpcReplyCommandFinished(true, gffCommandParameter.LogFile, commandScan.Info));
            }
            catch (LantavoGffCallFailedException exc)
            {
                LantavoTracer.TraceInfo("GFF scan post-processing failed");
                _client.SendCommand(new LantavoIpcReplyError(exc, _currentRequestId));
            }
            finally
            {
                _currentCommandParameter = null;
            }
        }

        /// <summary>
        /// Start dithering.
        /// </summary>
        /// <param name="commandDither">Parameters for dithering.</param>
        [LantavoTraceEntryExit]
        private void StartDithering(LantavoIpcCommandDither commandDither)
        {
            if (_currentCommandParameter != null)
            {
                LantavoTracer.TraceWarning("Currently already inside a gff-call!");
            }

            try
            {
                DoStartGffCommand(commandDither);
                // Dithering takes the print object, output file and ICC container. Like scan
                // processing, it reports only progress and answers success with the command's
                // Info.
                LantavoGffCommandParameterDither gffCommandParameter = new LantavoGffCommandParameterDither(LantavoGffCommandPriority.Normal, commandDither.PrintObject, commandDither.OutputFile, commandDither.IccContainer, null, ProgressCallback);
                RegisterCurrentCommandParameter(gffCommandParameter);

                _gffCore.DoDithering(gffCommandParameter, ProgressCallback);

                _client.SendCommand(new LantavoIpcReplyCommandFinished(true, gffCommandParameter.LogFile, commandDither.Info));
            }
            catch (LantavoGffCallFailedException exc)
            {
                LantavoTracer.TraceInfo("GFF dithering failed");
                _client.SendCommand(new LantavoIpcReplyError(exc, _currentRequestId));
            }
            finally
            {
                _currentCommandParameter = null;
            }
        }

        /// <summary>
        /// Subscribed once per created core in CreateGraphicsEngine. It only swaps the cached
        /// reference that StartGffCallScannerCommand returns for Status requests.
        /// </summary>
        private void GffCore_ScannerStatusReceived(object sender, LantavoScannerStatusEventArgs e)
        {
            _currentScannerStatus = e.Status;
        }


        #endregion

        #region public methods

        /// <summary>
        /// Never times out (lease will be handled by DotNet remoting lifetime service).
        /// </summary>
        /// <returns>Null</returns>
        public override object InitializeLifetimeService()
        {
            // Returning null gives this object an infinite remoting lifetime, so it stays
            // reachable as the sponsor that command parameter leases call back into.
            return null;
        }

        /// <summary>
        /// Cleanup anything linked to the host.
        /// </summary>
        public void Cleanup()
        {
            // Only traces when no core was ever created.
            LantavoTracer.TraceInfo("Cleanup");
            if (_gffCore != null)
            {
                try
                {
                    // The running action is interrupted first, then the scanner is stopped, with a
                    // one-second sleep after each step. Cleanup therefore takes about two seconds
                    // unless a step throws. Any failure is traced and swallowed, so Cleanup always
                    // returns normally.
                    _gffCore.InterruptCurrentAction();
                    Thread.Sleep(1000);
                    _gffCore.RunStopScanner(); // stop the scanner if gff was restart the normal shudown is not possible.
                    Thread.Sleep(1000);
                    LantavoTracer.TraceInfo("Stop scanner if needed");
                }
                catch (Exception exc)
                {
                    LantavoTracer.TraceException(exc);
                }
            }
        }

        /// <summary>
        /// Register the object for lease and create sponsor.
        /// </summary>
        /// <param name="commandParameter">The created ultimate command parameter.</param>
        [LantavoTraceEntryExit]
        private void RegisterCurrentCommandParameter(LantavoGffCommandParameter commandParameter)
        {
            // Set before the lease is registered, so a renewal request that comes right away
            // already recognizes this parameter's lease.
            _currentCommandParameter = commandParameter;
            // Marshaling publishes the parameter for remote callers and gives it a lease. The
            // lease is then read back, and this object is registered as its sponsor.
            RemotingServices.Marshal(commandParameter);
            var lease = RemotingServices.GetLifetimeService(commandParameter) as ILease;
            lease.Register(this);
        }

        /// <summary>
        /// If the object is still referenced in GFF, then renew it.
        /// </summary>
        /// <param name="lease">The lease expiring.</param>
        /// <returns>If renew, TimeSpan of next expiration, if not timespan 0.</returns>
        [LantavoTraceEntryExit]
        public TimeSpan Renewal(ILease lease)
        {
            if (lease == null)
            {
                throw new ArgumentNullException(nameof(lease));
            }

            // A lease is renewed only while it belongs to the current command parameter, by
            // returning RenewOnCallTime. Once a Start method clears the field in finally, the same
            // lease gets zero, which tells remoting not to renew, so the parameter's lease can
            // expire.
            if (_currentCommandParameter != null && lease == _currentCommandParameter.GetLifetimeService())
            {
                return lease.RenewOnCallTime;
            }

            return TimeSpan.Zero;
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        /// <param name="disposing">True to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    // The client is disposed before the engine core; the core goes through
                    // DisposeIfDisposable.
                    _client.Dispose();
                    _gffCore.DisposeIfDisposable();
                }

                // Set even when disposing is false, so a second call does nothing.
                _disposed = true;
            }
        }

        /// <summary>
        /// Releases all resources used by this object.
        /// </summary>
        [LantavoTraceEntryExit]
        public void Dispose()
        {
            // Dispose(true) already sets the flag; checking it here as well makes repeated calls
            // skip SuppressFinalize too.
            if (!_disposed)
            {
                Dispose(true);
                GC.SuppressFinalize(this);
                _disposed = true;
            }
        }
        #endregion
    }
}
