namespace De.Lantavo.OfflineServer {
	using De.DorraRo;
	using De.DorraRo.Model;
	using Server;
	using System;
	using System.Diagnostics.CodeAnalysis;
	using System.Threading;

	/// <summary>
	///  Diese Klasse startet die ServiceHosts für einen Offline Server. 
	/// </summary>
	public sealed class ElroNex : IDisposable {
		/// <summary>
		///  Default-Konstruktor. 
		/// </summary>
		/// <param name="serverType"></param>
		[LantavoTraceEntryExit]
		public ElroNex(LantavoServerType serverType) {
			// Only offline server types may be hosted here; any other type is rejected before the
			// shared server setting below is touched.
			if (! LantavoNewToolsPortable.IsOffline(serverType)) {
				throw new ArgumentException(LantavoNewToolsPortable.ExceptionFormat("The server type {0} doesn't belong to an offline server.", serverType), "serverType");
			}

			// Set before the service hosts are created, so code that reads this process-wide flag
			// sees a server service from then on.
			LantavoServerSetting.ApplicationIsServerService = true;
			this._serverType = serverType;
			this._hostManager = null;
			// The thread is created but not started; Start launches it, and it receives this
			// instance as its start argument.
			this._workerThread = new Thread(WorkerThread);
			this._workerThread.Name = "ElroNex.WorkerThread";
			// Created unsignaled, so the worker blocks until Stop sets it; being manual-reset, it
			// stays set after one signal.
			this._workerStopEvent = new ManualResetEvent(false);
		}


		/// <summary>
		///  Startet einen Offline Server. 
		/// </summary>
		/// <param name="serverType"></param>
		/// <param name="fileNameAppendage"></param>
		/// <param name="cancellationToken"></param>
		/// <param name="args"></param>
		[LantavoTraceEntryExit]
		public static void Run(LantavoServerType serverType, string fileNameAppendage, CancellationToken? cancellationToken, params string[] args) {
			// Test, ob dieser Offline Server zulässig ist. 
			if (! LantavoNewToolsPortable.IsOffline(serverType)) {
				throw new ArgumentException(LantavoNewToolsPortable.ExceptionFormat("The server type {0} doesn't belong to an offline server.", serverType), "serverType");
			}

			// Tracer starten, falls noch nicht schon geschehen. 
			bool callTracerInitAndQuit = ! LantavoTracer.IsInitialized;
			// The tracer is initialized here only if no caller did it first, and quit in the
			// finally block under the same condition, so a tracer the caller owns outlives this
			// call.
			if (callTracerInitAndQuit) {
				LantavoTracer.Init(new LantavoTracerCore(fileNameAppendage));
			}

			Mutex mutex = null;
			try {
				// Falls der StandAlone Offline Server eine Instanz startet, muss das global mit einer Mutex geregelt werden, die im Globalen Sitzungsbereich liegt.
				if (LantavoNewToolsPortable.IsStandalone(serverType)) {
					// The mutex is only created and owned for the standalone type; other offline
					// types run without it.
					bool createdNew;
					// The Global prefix puts the name in the machine-wide namespace, so instances
					// in other sessions see the same mutex.
					string name = "Global\\ElroNex(Standalone)";
					mutex = new Mutex(true, name, out createdNew);
					if (createdNew) {
						LantavoTracer.TraceInfo("Mutex '{0}' created.", name);
					} else {
						// A second standalone instance is only traced as an error here; it does
						// not return and goes on to start its own server.
						LantavoTracer.TraceError("Mutex '{0}' not created.", name);
					}
				}

				// Offline Server starten. 
				using (ElroNex offlineServer = new ElroNex(serverType)) {
					// Blocks until the worker thread ends, that is until the cancellation token
					// fires or startup fails.
					offlineServer.Run(cancellationToken, args);
				}
			} catch (Exception ex) {
				// Errors are traced and swallowed, so Run never throws for failures after the
				// argument check.
				LantavoTracer.TraceException(ex);
			} finally {
				if (mutex != null) {
					// Disposing closes the handle without ReleaseMutex, so the next instance that
					// opens the name may see it as abandoned.
					mutex.Dispose();
					mutex = null;
				}

				// Tracer stoppen. 
				if (callTracerInitAndQuit) {
					LantavoTracer.Quit();
				}
			}
		}


		#region Private Member --------------------------------------------------------------------
		/// <summary>
		///  Der Server-Typ. 
		/// </summary>
		private readonly LantavoServerType _serverType;

		/// <summary>
		///  Hält die LantavoServiceHosts am Laufen. 
		/// </summary>
		private LantavoServiceHostManager _hostManager;

		/// <summary>
		///  Arbeits-Thread. 
		/// </summary>
		private readonly Thread _workerThread;

		/// <summary>
		///  Event um den Arbeits-Thread zu beenden. 
		/// </summary>
		[SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "MRE", Justification = "MRE is a well-known TLA.")]
		private readonly ManualResetEvent _workerStopEvent;

		/// <summary>
		///  Zeigt an, ob dieses Objekt bereits verworfen worden ist. 
		/// </summary>
		private bool _disposed;
		#endregion Private Member -----------------------------------------------------------------



		#region Server Thread ---------------------------------------------------------------------******************************
		/// <summary>
		///  Worker-Thread-Start-Routine. 
		/// </summary>
		[LantavoTraceEntryExit]
		private static void WorkerThread(object data) {
			// The start argument is always the owning instance, passed by Start.
			ElroNex localThis = data as ElroNex;
			if (localThis != null) {
				LantavoTracer.TraceInfo("WorkerThread: Enter.");
				try {
					// Im Dev. Environment auf das Verzeichnis gehen, in dem die Assembly liegt. 
					LantavoNewTools.SetCurrentDirectoryToAssemblyLocation(typeof(ElroNex).Assembly, null);

					// Das Environment tracen. 
					LantavoTracerCore.TraceEnvironment(LantavoTraceLevels.Info, typeof(ElroNex).Assembly);

					// Den Server starten. 
					localThis.StartServiceHostManager();

					// Endlos laufen. Faktisch läuft der Service-Host im Hintergrund. 
					LantavoTracer.TraceInfo("WorkerThread: waiting for stop...");
					// No timeout: only Stop setting the event, directly or through the
					// cancellation token, ends this wait.
					localThis._workerStopEvent.WaitOne(Timeout.Infinite);
				} catch (Exception ex) {
					LantavoTracer.TraceException(ex);
					// Stop is called on this same thread here, so it shuts the host manager down
					// but skips the event and the Join, which would otherwise deadlock on itself.
					localThis.Stop();
				} finally {
					// Den Server herunterfahren. 
					localThis.StopServiceHostManager();

					LantavoTracer.TraceInfo("WorkerThread: Leave.");
				}
			}
		}

		/// <summary>
		///  Start der Arbeits, die bis zum Abbruch läuft. 
		/// </summary>
		[LantavoTraceEntryExit]
		private void Run(CancellationToken? cancellationToken, params string[] args) {
			LantavoTracer.TraceInfo("Run: Enter.");
			this.Start(cancellationToken, args);
			LantavoTracer.TraceInfo("Run: Join WorkerThread...");
			// Returns immediately when Start skipped the thread because the token was already
			// cancelled; Join on an unstarted thread does not wait.
			this._workerThread.Join();

			LantavoTracer.TraceInfo("Run: Leave.");
		}

		/// <summary>
		///  Veranlaßt den ServiceHostManager zu starten. 
		/// </summary>
		[LantavoTraceEntryExit]
		private void Start(CancellationToken? cancellationToken, params string[] args) {
			LantavoTracer.TraceInfo("Start: Enter.");
			// A token that is null, or not yet cancelled, starts the server.
			if (cancellationToken?.IsCancellationRequested == true) {
				LantavoTracer.TraceInfo("Start: Canceled.");
			} else {
				// Starten. 
				this._workerThread.Start(this);

				// Stoppen, falls der CancellationToken zurückgerufen wird. 
				if (cancellationToken != null) {
					// If the token is already cancelled by now, Register runs Stop at once on this
					// thread.
					cancellationToken.Value.Register(this.Stop);
				}
			}
			LantavoTracer.TraceInfo("Start: Leave.");
		}

		/// <summary>
		///  Veranlaßt den ServiceHostManager zu stoppen. 
		/// </summary>
		[LantavoTraceEntryExit]
		private void Stop() {
			LantavoTracer.TraceInfo("Stop: Enter");

			// Den Dispatcher stoppen. 
			if (this._hostManager != null) {
				// Shutdown comes first, before the worker is woken, so the hosts stop while the
				// worker still holds the manager.
				this._hostManager.Shutdown();
				LantavoTracer.TraceInfo("Stop: shutdown OK.");
			}

			// Falls das nicht der aktuelle Thread ist, sondern der eigentliche Arbeits-Thread, dann diesen ordentlich beenden. 
			if (Thread.CurrentThread != this._workerThread && this._workerThread.IsAlive) {
				this._workerStopEvent.Set();
				// Waits until the worker's finally block has disposed the host manager.
				this._workerThread.Join();
			}
			LantavoTracer.TraceInfo("Stop: Leave.");
		}
		#endregion Server Thread ------------------------------------------------------------------



		#region ServiceHostManager ----------------------------------------------------------------
		/// <summary>
		///  Startet den WcfServiceHostManager. 
		/// </summary>
		[LantavoTraceEntryExit]
		private void StartServiceHostManager() {
			LantavoTracer.TraceInfo("StartServiceHostManager: Enter.");
			try {
				// Host-Managers, der die SSP Services startet. 
				this._hostManager = new LantavoServiceHostManager(this._serverType);
				LantavoTracer.TraceInfo("StartServiceHostManager: new OK.");

				// Hosts erstellen. 
				this._hostManager.Create();
				LantavoTracer.TraceInfo("StartServiceHostManager: create OK.");
			} catch (Exception ex) {
				LantavoTracer.TraceException(ex);
				// Rethrown so the worker thread's handler calls Stop and then disposes the
				// manager.
				throw;
			} finally {
				LantavoTracer.TraceInfo("StartServiceHostManager: Leave.");
			}
		}

		/// <summary>
		///  Stoppt den WcfServiceHostManager. 
		/// </summary>
		[LantavoTraceEntryExit]
		private void StopServiceHostManager() {
			LantavoTracer.TraceInfo("StopServiceHostManager: Enter.");
			try {
				if (this._hostManager != null) {
					this._hostManager.Dispose();
					// Set to null so Dispose and a later Stop do not touch the disposed manager.
					this._hostManager = null;
					LantavoTracer.TraceInfo("StopServiceHostManager: dispose OK.");
				}
			} catch (Exception ex) {
				// Errors while disposing are traced only, so the worker's finally block always
				// completes.
				LantavoTracer.TraceException(ex);
			} finally {
				LantavoTracer.TraceInfo("StopServiceHostManager: Leave.");
			}
		}
		#endregion ServiceHostManager -------------------------------------------------------------



		#region IDisposable Implementation --------------------------------------------------------
		/// <summary>
		///  Diese Funktion räumt auf und gibt alle Ressourcen frei. 
		/// </summary>
		/// <param name="disposing">True, ein Aufruf von <see cref="Dispose()"/>; sonst false.</param>
		private void Dispose(bool disposing) {
			// A second Dispose call does nothing.
			if (!this._disposed) {
				if (disposing) {
					// Release all managed resources
					if (this._hostManager != null) {
						this._hostManager.Dispose();
					}
				}

				// Release all unmanaged resources - NONE!

				this._disposed = true;
			}
		}

		/// <summary>
		///  Verwirft dieses Element und gibt seine Ressourcen frei.
		/// </summary>
		public void Dispose() {
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}
		#endregion IDisposable Implementation -----------------------------------------------------
	}
}
