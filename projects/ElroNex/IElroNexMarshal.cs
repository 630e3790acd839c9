namespace De.Lantavo.OfflineServer {
	using De.DorraRo.Model;

	/// <summary>
	///  Starts and stops the offline server in the application domain it is created in (for .Net Remoting). 
	/// </summary>
	public interface IElroNexMarshal {
		/// <summary>
		///  Indicates whether the offline server is running. 
		/// </summary>
		bool IsOfflineServerRunning { get; }

		/// <summary>
		///  Starts the offline server of the type; the appendage names its log files. 
		/// </summary>
		void StartOfflineServer(LantavoServerType serverType, string fileNameAppendage);

		/// <summary>
		///  Stops the offline server. 
		/// </summary>
		void StopOfflineServer();

		/// <summary>
		///  Gets the static data of the offline or the online server. 
		/// </summary>
		ILantavoServerStaticData GetStaticData(bool isOfflineServer);
	}
}
