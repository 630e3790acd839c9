namespace De.Lantavo.OfflineServer {
	using De.DorraRo;
	using De.DorraRo.Model;
	using System;
	using System.Threading;
	using System.Threading.Tasks;

	/// <summary>
	///  A class that implementes IOfflineServerMarshal. Useful for .Net Remoting. 
	/// </summary>
	public class ElroNexMarshal : MarshalByRefObject, IElroNexMarshal {
		#region Private Member --------------------------------------------------------------------
		/// <summary>
		///  This is synchronizing the access to this class. 
		/// </summary>
		private readonly object _syncLock = new object();

		/// <summary>
		///  The cancellationTokenSource for signaling to stop. 
		/// </summary>
		private CancellationTokenSource _cancellationTokenSource;
		#endregion Private Member -----------------------------------------------------------------



		#region IOfflineServerMarshal Members -----------------------------------------------------
		/// <summary>
		///  Indicates whether the Offline Server is running or not. 
		/// </summary>
		public bool IsOfflineServerRunning {
			// Running here means a start was accepted and not stopped yet; it stays true even
			// after the server task ends on its own.
			get {
				lock (this._syncLock) {
					return this._cancellationTokenSource != null;
				}
			}
		}
		#endregion IOfflineServerMarshal Members --------------------------------------------------



		/// <summary>
		///  Default-Konstruktor. 
		/// </summary>
		public ElroNexMarshal() {
			this._cancellationTokenSource = null;
		}


		#region IOfflineServerMarshal Members -----------------------------------------------------
		/// <summary>
		///  Start the Offline-Server. Will be cancelled by StopOfflineServer(). 
		/// </summary>
		/// <param name="serverType"></param>
		/// <param name="fileNameAppendage"></param>
		public void StartOfflineServer(LantavoServerType serverType, string fileNameAppendage) {
			// Test, ob dieser Offline Server zulässig ist. 
			if (!LantavoNewToolsPortable.IsOffline(serverType)) {
				throw new ArgumentException(LantavoNewToolsPortable.ExceptionFormat("The server type {0} doesn't belong to an offline server.", serverType), "serverType");
			}

			// Tracer starten, falls noch nicht schon geschehen. 
			bool callTracerInitAndQuit = !LantavoTracer.IsInitialized;
			// Same ownership rule as in ElroNex.Run: only a tracer started here is quit by this
			// instance, after the task finishes.
			if (callTracerInitAndQuit) {
				LantavoTracer.Init(new LantavoTracerCore(fileNameAppendage));
			}

			// Tracen. 
			LantavoTracer.TraceInfo("StartOfflineServer: Enter; ServerType={0}, FileNameAppendage='{1}'.", serverType, fileNameAppendage);

			// Den Arbeits-Task mit dem Offline Server starten. 
			lock (this._syncLock) {
 				LantavoTracer.TraceDebug("StartOfflineServer: Enter lock.");
				// A second start while a source exists is ignored, so at most one server task runs
				// per marshal object.
				if (this._cancellationTokenSource == null) {
					this._cancellationTokenSource = new CancellationTokenSource();
					Task.Run(() => {
						LantavoTracer.TraceInfo("Running OfflineServer in task...");
						// The field is read when the task runs, not when it is queued; a stop in
						// between leaves it null or disposed.
						ElroNex.Run(serverType, fileNameAppendage, this._cancellationTokenSource.Token);
						LantavoTracer.TraceInfo("Running OfflineServer in task: done.");
					}).WaitNot("OfflineServerMarshal-OfflineServerTask", false, null, _ => {
						// Tracer stoppen. 
						if (callTracerInitAndQuit) {
							// Runs as the continuation after the task, so the tracer is quit only
							// once the server has shut down.
							LantavoTracer.Quit();
						}
					});
				} else {
					LantavoTracer.TraceInfo("StartOfflineServer: Server already running.");
 				}
 				LantavoTracer.TraceDebug("StartOfflineServer: Leave lock.");
			}
			LantavoTracer.TraceInfo("StartOfflineServer: Leave.");
		}

		/// <summary>
		///  Stop the Offline-Server. 
		/// </summary>
		public void StopOfflineServer() {
			LantavoTracer.TraceInfo("StopOfflineServer: Enter.");
			lock (this._syncLock) {
 				LantavoTracer.TraceDebug("StopOfflineServer: Enter lock.");
				if (this._cancellationTokenSource != null) {
					// Cancel runs the registered Stop synchronously, so this call blocks, while
					// holding the lock, until the worker thread has joined.
					this._cancellationTokenSource.Cancel();
					this._cancellationTokenSource.Dispose();
					// Cleared so a later StartOfflineServer can launch a new server.
					this._cancellationTokenSource = null;
				} else {
					LantavoTracer.TraceInfo("StopOfflineServer: Server not running.");
				}
				LantavoTracer.TraceDebug("StopOfflineServer: Leave lock.");
			}
			LantavoTracer.TraceInfo("StopOfflineServer: Leave.");
		}


		/// <summary>
		///  Gets all static data of the Offline-Server. 
		/// </summary>
		public ILantavoServerStaticData GetStaticData(bool isOfflineServer) {
			// A new instance is built per call, so current app settings are read each time.
			return new LantavoServerStaticData(isOfflineServer);
		}
		#endregion IOfflineServerMarshal Members --------------------------------------------------
	}
}
