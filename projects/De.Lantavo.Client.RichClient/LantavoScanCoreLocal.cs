/*
 * Runs scans and scanner maintenance commands locally by queueing command parameters on the
 * injected graphics core command manager, each tagged with this instance as its owner. Results
 * come back through the command manager's events. The finished and error handlers keep only this
 * instance's Scan commands and pass them to HandleScanFinished, which records success, calls
 * DoScanFinished, saves the log file and updates IsFollowUpScan. Scanner start-up waits until the
 * graphics engine controller reports a non-null GraphicsEngineProvider, then reserves a core and
 * queues InitScanner only if that reservation succeeded. Status events overwrite ScannerState,
 * which RetrieveScannerStatus hands out as a deep clone.
 */
#region Includes  

using System;
using System.ComponentModel;
using De.Lantavo.Client.Common.Controllers;
using De.DorraRo;
using De.Lantavo.GraphicsEngine;
using De.Lantavo.Scanner;
using De.Lantavo.ScanService;
using Ninject;

#endregion

namespace De.Lantavo.Client.RichClient
{
    public class LantavoScanCoreLocal : LantavoScanCoreBase, ILantavoScanService, IDisposable
    {
        #region Constructors 

        /// <summary>
        /// Both dependencies are required, and every event subscription is made here. The command
        /// handlers compare each command's Tag with this object, so commands queued by other owners
        /// on the same manager are ignored.
        /// </summary>
        [LantavoTraceEntryExit]
        [Inject]
        public LantavoScanCoreLocal(ILantavoGraphicsCoreCommandManager commandManager, ILantavoGraphicsEngineController graphicsEngineController)
        {
            if (commandManager == null) throw new ArgumentNullException(nameof(commandManager));
            if (graphicsEngineController == null) throw new ArgumentNullException(nameof(graphicsEngineController));

            _commandManager = commandManager;
            _graphicsEngineController = graphicsEngineController;
            _commandManager.ExecutingCommandFinished += CommandManager_ExecutingCommandFinished;
            _commandManager.ExecutingCommandError += CommandManager_ExecutingCommandError;
            _graphicsEngineController.PropertyChanged += GraphicsEngineController_PropertyChanged;

            _commandManager.ScannerStatusReceived += GraphicsEngineCore_ScannerStatusReceived;
        }

        #endregion

        #region Overrides of LantavoScanCoreBase

        /// <summary>
        /// Nothing is queued unless the scan state is Idle; then false is returned. If no scanner
        /// is installed, AddScannerCommand queues nothing but this still returns true.
        /// </summary>
        public override bool LightNormalization()
        {
            if (State == LantavoScanState.Idle)
            {
                AddScannerCommand(LantavoScannerCommand.LightNormalization);
                return true;
            }
            return false;
        }

        public override bool SetWidthDetection(LantavoCutMode cutMode)
        {
            if (State == LantavoScanState.Idle)
            {
                LantavoTracer.TraceInfo("Set scanner width detection mode to {0}", cutMode);

                // The cut mode becomes an extra job parameter: Auto gives "/auto_width_active=Y",
                // and any other mode gives "/auto_width_active=N".
                string additionalJobParameters = cutMode == LantavoCutMode.Auto ? "/auto_width_active=Y" : "/auto_width_active=N";
                AddScannerCommand(LantavoScannerCommand.SetScannerWidthDetection, additionalJobParameters);
                return true;
            }
            return false;
        }

        public override LantavoScannerStatus RetrieveScannerStatus()
        {
            // With no installed scanner the stored status is cleared, so the caller gets null.
            // Otherwise a status read is queued, and its answer comes back later through
            // ScannerStatusReceived.
            if (CurrentInstalledScanner != null)
            {
                AddScannerCommand(LantavoScannerCommand.ReadScannerStatus);
            }
            else
            {
                ScannerState = null;
            }
            // ScannerState is read once into a local, so the null check and the clone use the same
            // object even if a status event replaces it meanwhile. The value returned is whatever
            // was last received, not necessarily the answer to the read queued above.
            LantavoScannerStatus status = ScannerState;
            return status != null
                ? LantavoNewTools.DeepClone(status)
                : null;
        }

        private void AddScannerCommand(LantavoScannerCommand command)
        {
            AddScannerCommand(command, null);
        }

        /// <summary>
        /// Commands are queued at ImmediateHighPriority with this instance as Tag. When no scanner
        /// is installed the command is dropped without any signal to the caller.
        /// </summary>
        private void AddScannerCommand(LantavoScannerCommand command, string additionalJobParameter)
        {
            if (CurrentInstalledScanner != null)
            {
                _commandManager.AddCommandFromParameter(new LantavoGffCommandParameterScanner(
                    LantavoGffCommandPriority.ImmediateHighPriority,
                    command,
                    CurrentInstalledScanner,
                    this,
                    null,
                    additionalJobParameter));
            }
        }

        /// <summary>
        /// If the command manager is not yet initialized it throws InvalidOperationException. The
        /// flag then stays false, so the next DoInitScanner call tries to reserve the core again.
        /// </summary>
        private void InitializeScanCore()
        {
            try
            {
                _commandManager.RequestCoreForScanner();
                _scanCoreInitialized = true;
            }
            catch (InvalidOperationException)
            {
                LantavoTracer.TraceError("Core for scanning could not be reserved because command manager not yet initialized");
            }
        }

        private void HandleScanFinished(Boolean success, LantavoGffCommandParameterScan commandParameter)
        {
            // The result is set before the state, which the scan controller polls to read it.
            ScanResult.ScanSuccessful = success;
            DoScanFinished(success);

            // commandParameter is null if the finished command was not a
            // LantavoGffCommandParameterScan; that exception is caught and traced by the event
            // handlers.
            SaveGffLogFile(commandParameter.LogFile, GraphicsEngineDebugPath);

            // After a main scan the next scan is not a follow-up; after any other scan it is.
            // StartScan passes this flag into the next scan's command parameter.
            if (commandParameter.IsMainScan)
            {
                IsFollowUpScan = false;
            }
            else
            {
                IsFollowUpScan = true;
            }
        }
        #endregion

        #region Private Methods 

        /// <summary>
        /// The parameter carries the inverted preview flag, the current follow-up state and the two
        /// direct handlers. Through those handlers the image data arrives while the command runs.
        /// </summary>
        protected override void StartScan(LantavoScanRequest scanRequest)
        {
            if (scanRequest == null) throw new ArgumentNullException(nameof(scanRequest));

            LantavoGffCommandParameterScan commandParameters = new LantavoGffCommandParameterScan(
                LantavoGffCommandPriority.ImmediateHighPriority,
                scanRequest,
                CurrentInstalledScanner,
                CurrentFullPath,
                this,
                null,
                GraphicsCoreInstance_GraphicDataInitDirectEventHandler,
                GraphicsCoreInstance_GraphicDataReceivedDirectEventHandler,
                !scanRequest.IsPreviewScan,
                IsFollowUpScan);

            _commandManager.AddCommandFromParameter(commandParameters);
        }

        /// <summary>
        /// Returns true even when no scanner is installed and nothing was queued.
        /// </summary>
        [LantavoTraceEntryExit]
        protected override bool DoResetScanner()
        {
            AddScannerCommand(LantavoScannerCommand.ResetScanner);
            return true;
        }

        [LantavoTraceEntryExit]
        protected override bool DoStopScanner()
        {
            AddScannerCommand(LantavoScannerCommand.StopScanner);
            return true;
        }

        /// <summary>
        /// The core is reserved at most once. The result tells the caller whether the core is
        /// reserved, which is also the only case in which InitScanner is queued.
        /// </summary>
        [LantavoTraceEntryExit]
        protected override bool DoInitScanner()
        {
            if (!_scanCoreInitialized)
            {
                InitializeScanCore();
            }
            if (_scanCoreInitialized)
            {
                AddScannerCommand(LantavoScannerCommand.InitScanner);
            }
            return _scanCoreInitialized;
        }

        [LantavoTraceEntryExit]
        private void GraphicsEngineController_PropertyChanged(Object sender, PropertyChangedEventArgs e)
        {
            try
            {
                // Only a change to a non-null provider starts initialization; setting the provider
                // to null is ignored. Exceptions are traced rather than rethrown into the
                // controller.
                if (e.PropertyName == "GraphicsEngineProvider" && _graphicsEngineController.GraphicsEngineProvider != null)
                {
                    DoInitScanner();
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// An error on one of this instance's Scan commands is reported as a failed scan. Errors on
        /// other command types queued here, such as status reads or resets, are not handled.
        /// </summary>
        private void CommandManager_ExecutingCommandError(Object sender, LantavoExecutingCommandEventArgs e)
        {
            try
            {
                LantavoGffCommandParameter command = e?.CommandParameter;
                if ((command != null) && (command.Tag == this))
                {
                    if (command.CommandType == LantavoGffCommandType.Scan)
                    {
                        HandleScanFinished(false, command as LantavoGffCommandParameterScan);
                    }
                }
            }
            catch (Exception exc)
            {
                LantavoTracer.TraceException(exc);
            }
        }

        /// <summary>
        /// A Scan command of this instance that completes without error counts as a successful
        /// scan.
        /// </summary>
        private void CommandManager_ExecutingCommandFinished(Object sender, LantavoExecutingCommandEventArgs e)
        {
            try
            {
                LantavoGffCommandParameter command = e?.CommandParameter;
                if ((command != null) && (command.Tag == this))
                {
                    if (command.CommandType == LantavoGffCommandType.Scan)
                    {
                        HandleScanFinished(true, command as LantavoGffCommandParameterScan);
                    }
                }
            }
            catch (Exception exc)
            {
                LantavoTracer.TraceException(exc);
            }
        }

        /// <summary>
        /// Passes the data format announced before the image data to DoProcessInit. Exceptions are
        /// traced and not rethrown into the command manager.
        /// </summary>
        [LantavoTraceEntryExit]
        private void GraphicsCoreInstance_GraphicDataInitDirectEventHandler(Object sender, LantavoExecutingCommandGraphicsDataInitEventArgs e)
        {
            try
            {
                DoProcessInit(e.DataFormat);
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// When DoProcessData returns true, EndOfData is set on the event args, where the sender
        /// can read it after the handler returns. A false result leaves the incoming value
        /// unchanged.
        /// </summary>
        private void GraphicsCoreInstance_GraphicDataReceivedDirectEventHandler(Object sender, LantavoExecutingCommandGraphicsDataEventArgs e)
        {
            try
            {
                if (DoProcessData(e.Data, e.EndOfData))
                {
                    e.EndOfData = true;
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }


        /// <summary>
        /// Every received status replaces the stored one, whether or not this instance requested
        /// it.
        /// </summary>
        [LantavoTraceEntryExit]
        private void GraphicsEngineCore_ScannerStatusReceived(Object sender, LantavoScannerStatusEventArgs e)
        {
            try
            {
                ScannerState = e.Status;
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        #endregion

        #region Fields 

        private readonly ILantavoGraphicsCoreCommandManager _commandManager;
        private readonly ILantavoGraphicsEngineController _graphicsEngineController;
        private Boolean _scanCoreInitialized;
        private Boolean _disposed;

        #endregion

        #region Public Properties 

        /// <summary>
        /// Folder handed to SaveGffLogFile after each finished or failed scan.
        /// </summary>
        public String GraphicsEngineDebugPath { get; set; }

        #endregion


        #region Overrides of LantavoDisposable

        /// <summary>Dispose all un-managed resources</summary>
        protected override void Dispose(Boolean disposing)
        {
            // The base class is disposed first. The flag makes repeated calls harmless, and the
            // status event is unsubscribed only on an explicit dispose, when disposing is true.
            base.Dispose(disposing);
            if (!_disposed)
            {
                if (disposing)
                {
                    if (_commandManager != null)
                    {
                        _commandManager.ScannerStatusReceived -= GraphicsEngineCore_ScannerStatusReceived;
                    }
                }
                _disposed = true;
            }
        }
        #endregion

    }
}
