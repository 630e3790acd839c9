/*
 * Builds the tracer's output devices from application settings when it is constructed. For each
 * device type in the static array, it reads the attribute's DeviceType, looks up the app setting
 * "TraceDevice_<DeviceType>", and, if that setting is non-empty, creates the device and feeds it
 * the semicolon-separated Name=Value pairs through SetParameter. It then reads the tracing flags
 * into the setting object. Static helpers report an unhandled exception in a message box and trace
 * a block of environment values. The TCP and UDP devices store host and port through SetParameter,
 * which must run before Open. Close nulls their connection fields so that IsWritable then reports
 * false.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Documents;
using De.DorraRo.FileSystem;

#pragma warning disable 1591

namespace De.DorraRo
{
	/// <summary>
	/// The main class which manages the behaviour of the LANTAVO-Tracer.
	/// </summary>
	public class LantavoTracerCore : ILantavoTracerCore
	{
		#region Fields (static)

		/// <summary>
		/// Each type must carry a LantavoTracerOutputDeviceAttribute, whose DeviceType forms the
		/// settings key, and must have a public parameterless constructor, because Initialize
		/// creates it with Activator.CreateInstance(Type).
		/// </summary>
		private static readonly Type[] AVAILABLE_TRACE_DEVICES =
		{
			typeof(LantavoTracerFileOutputDevice),
			typeof(LantavoTracerTcpOutputDevice),
			typeof(LantavoTracerUdpOutputDevice),
		};

		#endregion


		#region Fields

		private readonly LantavoTracerSetting _tracerSetting;
		/// <summary>
		/// Filled by Initialize during construction; each entry is configured but not opened.
		/// </summary>
		private readonly List<ILantavoTracerOutputDevice> _outputDevices;

		#endregion

		#region Constructors

		/// <summary>
		/// fileNameAppendage is handed to LantavoTracer.GetAdjustedFileName for every FILENAME
		/// parameter of a configured device.
		/// </summary>
		public LantavoTracerCore(string fileNameAppendage)
		{
			_tracerSetting = new LantavoTracerSetting();
			_outputDevices = new List<ILantavoTracerOutputDevice>();
			Initialize(fileNameAppendage);
		}

		#endregion


		#region Properties

		public LantavoTracerSetting TracerSetting
		{
			get{ return _tracerSetting; }
		}

		/// <summary>
		/// Returns the live list typed as read-only, not a copy.
		/// </summary>
		public IReadOnlyList<ILantavoTracerOutputDevice> OutputDevices
		{
			get{ return _outputDevices; }
		}

		#endregion


		#region Methods (static)

		/// <summary>
		/// Returns at once for null; otherwise the exception is traced before the message box is
		/// shown, so the trace is written even while the modal box blocks the thread.
		/// </summary>
		public static void MainException(Exception ex)
		{
		    if (ex == null) return;

		    LantavoTracer.TraceWarning("Unhandled exception in main method!");
		    LantavoTracer.TraceException(ex);

			var CAPTION = string.Empty;
			var applicationName = (string) null;
			var contactPersones = (string[]) null;

			var invariantCulture = CultureInfo.InvariantCulture;
			// INDENT prefixes each listed value so that it stands out under its heading line in
			// the message text.
			const string INDENT = "   ";
			var sb = new StringBuilder();
			sb.AppendFormat(invariantCulture, "Unhandled exception in main method!");
			sb.AppendLine();


			if(applicationName != null)
			{
				sb.AppendLine();
				sb.AppendFormat(invariantCulture, "Affected application:");
				sb.AppendLine();
				sb.AppendFormat(CultureInfo.InvariantCulture, "{0}{1}", INDENT, applicationName);
				sb.AppendLine();
			}

			if(contactPersones != null && contactPersones.Length != 0)
			{
				sb.AppendLine();
				sb.AppendFormat(invariantCulture, "Please contact:");
				sb.AppendLine();
				foreach(var contactPerson in contactPersones)
				{
					sb.AppendFormat(invariantCulture, "{0}{1}", INDENT, contactPerson);
					sb.AppendLine();
				}
			}

			MessageBox.Show(sb.ToString(), CAPTION);
		}

		/// <summary>
		/// Writes the whole banner in one Trace call at the given level. A null assembly leaves the
		/// version empty.
		/// </summary>
		public static void TraceEnvironment(LantavoTraceLevels level, Assembly assembly)
		{
			var assemblyVersion = string.Empty;
			if (assembly != null)
			{
				var assemblyName = new AssemblyName(assembly.FullName);
				assemblyVersion = assemblyName.Name + " " + assemblyName.Version;
			}
			// Environment.TickCount is milliseconds since system start; for example 3723000 is
			// shown as "1:02:03" by the {1:g} format. It turns negative after about 24.9 days of
			// uptime, and the span then prints negative.
			var tickCount = Environment.TickCount;
			// GC.GetTotalMemory(forceFullCollection: true) runs a full collection before
			// measuring, so each call of this method triggers a garbage collection.
			LantavoTracer.Trace(
				1,
				level,
				"******************************************",
				LantavoTracer.Format(" ENVIRONMENT           {0:F}", DateTime.Now),
				"******************************************",
				LantavoTracer.Format(" Tick count:           {0}   (= {1:g})", tickCount, TimeSpan.FromMilliseconds(tickCount)),
				LantavoTracer.Format(" Current directory:    {0}", Environment.CurrentDirectory),
				LantavoTracer.Format(" Machine name:         {0}", Environment.MachineName),
				LantavoTracer.Format(" OS Version:           {0}", Environment.OSVersion),
				LantavoTracer.Format(" Processor count:      {0}", Environment.ProcessorCount),
				LantavoTracer.Format(" User name:            {0}", Environment.UserName),
				LantavoTracer.Format(" User domain name:     {0}", Environment.UserDomainName),
				LantavoTracer.Format(" Interactive mode:     {0}", Environment.UserInteractive),
				LantavoTracer.Format(" CLR version:          {0}", Environment.Version),
				LantavoTracer.Format(" Working set:          {0}", Environment.WorkingSet),
				LantavoTracer.Format(" TMP:                  {0}", Environment.GetEnvironmentVariable("TMP")),
				LantavoTracer.Format(" TEMP:                 {0}", Environment.GetEnvironmentVariable("TEMP")),
				LantavoTracer.Format(" Memory:               {0}", GC.GetTotalMemory(forceFullCollection: true)),
				LantavoTracer.Format(" Assembly Version:     {0}", assemblyVersion),
				LantavoTracer.Format(" Process Id:           {0}", Process.GetCurrentProcess().Id),
				"******************************************"
				);
		}

		#endregion


		#region Methods

		/// <summary>
		/// Throws InvalidOperationException when no WPF Application object exists; otherwise it
		/// asks the current WPF application to shut down.
		/// </summary>
		public void ShutdownApplication()
		{
			// Implementierung --> WPF Application shutdown
			if (Application.Current == null)
			{
				throw new InvalidOperationException("There is no Application object for the current AppDomain.");
			}
			Application.Current.Shutdown();
		}

		public string DetermineSourceFromStackFrame(int skipFrames)
		{
			try
			{
				// Frame 0 is this method itself, so skipFrames 0 names the direct caller and 1
				// names the caller's caller. An index past the stack makes GetFrame return null,
				// and the resulting exception is turned into the error text below instead of
				// propagating.
				var methodBase = new StackTrace().GetFrame(1 + skipFrames).GetMethod();
				return DetermineSourceFromMethodBase(methodBase, withFullName: false);
			}
			catch(Exception ex)
			{
				return LantavoTracer.Format("<error while determining source from stack frame: {0}>", LantavoNewToolsPortable.MessageAndType(ex));
			}
		}

		/// <summary>
		/// The source is built as "Class.Method(flag)": constructors appear as "Constructor", and
		/// the flag is 'S' for a serializable type, 'N' otherwise, and 'X' when there is no
		/// reflected type. For example, Open on LantavoTracerTcpOutputDevice yields
		/// "LantavoTracerTcpOutputDevice.Open(N)" with withFullName false.
		/// </summary>
		public string DetermineSourceFromMethodBase(MethodBase methodBase, bool withFullName)
		{
			string source;
			if(methodBase == null)
			{
				source = "<error: MethodBase is null.>";
			}
			else
			{
				var methodName = (methodBase.IsConstructor ? "Constructor" : methodBase.Name);
				string className;
				char serializationFlag;
				if(methodBase.ReflectedType == null)
				{
					className = "<error: ReflectedType is null.>";
					serializationFlag = 'X';
				}
				else
				{
					className = (withFullName ? methodBase.ReflectedType.FullName : methodBase.ReflectedType.Name);
					serializationFlag = (methodBase.ReflectedType.IsSerializable ? 'S' : 'N');
				}
				source = LantavoTracer.Format("{0}.{1}({2})", className, methodName, serializationFlag);
			}
			return source;
		}

		public Tuple<int, string> DetermineCurrentThreadInfo()
		{
			var currentThread = Thread.CurrentThread;
			if(currentThread != null)
			{
				// The name is null for a thread that was never given a name.
				return new Tuple<int, string>(currentThread.ManagedThreadId, currentThread.Name); // ThreadId, ThreadName
			}
			return null;
		}

		public string GetStackTrace()
		{
			// The text includes the frames of this method and of the property getter, not only the
			// caller's frames.
			return Environment.StackTrace;
		}

		private void Initialize(string fileNameAppendage)
		{
			var appSettingsReader = new AppSettingsReader();
			try
			{
				foreach(var traceDeviceType in AVAILABLE_TRACE_DEVICES)
				{
					var attributes = traceDeviceType.GetCustomAttributes(typeof(LantavoTracerOutputDeviceAttribute), inherit: true);
					foreach(var element in attributes)
					{
						var attribute = element as LantavoTracerOutputDeviceAttribute;
						if(attribute != null)
						{
							// For the attribute "Tcp" the key read is "TraceDevice_Tcp".
							var deviceTypeName = LantavoNewToolsPortable.InvariantGuardedFormat("TraceDevice_{0}", attribute.DeviceType);
							// Surrounding semicolons are trimmed, and a missing or empty setting
							// skips the device, so only configured devices are created.
							var parameters = LantavoNewTools.ReadNonEnumValue(appSettingsReader, deviceTypeName, string.Empty).Trim(';');
							if(!string.IsNullOrEmpty(parameters))
							{
								var newDevice = (ILantavoTracerOutputDevice) Activator.CreateInstance(traceDeviceType);
								// Example: "AutoExport=Enabled;Server=Local;Folder=X;AutoLocation=Disabled"
								var paramParts = parameters.Split(';');
								foreach(var paramPart in paramParts)
								{
									// Example: "Server=Local"
									var nameAndValue = paramPart.Split('=');
									// Parts without exactly one '=' are skipped; for example
									// "Folder=a=b" splits into three pieces and is dropped without
									// notice.
									if(nameAndValue.Length == 2)
									{
										// The name is matched case-insensitively, and only a
										// FILENAME value is rewritten before it reaches the
										// device.
										if(nameAndValue[0].ToUpperInvariant() == "FILENAME")
										{
											// Example change: "{SERVERPATH}Trace.log" (direct server) to "C:\Trace{X}.log" or "{APP}Trace{X}.log" (local path)
											nameAndValue[1] = LantavoTracer.GetAdjustedFileName(nameAndValue[1], fileNameAppendage);
										}
										newDevice.SetParameter(nameAndValue[0], nameAndValue[1]);
									}
								}
								// The device is added unopened; Initialize never calls Open.
								_outputDevices.Add(newDevice);
							}
						}
					}
				}
			}
			catch(Exception ex)
			{
				// Any exception stops setting up the remaining devices but keeps those already
				// added, and the settings below are still read.
				Debug.WriteLine("Cannot initialize LantavoTraceOutputDevices: {0}", new object[]{LantavoNewToolsPortable.StringExceptionType(ex)});
			}

			// Each setting is read with the current value in _tracerSetting passed as the fallback
			// default.
			_tracerSetting.TraceLevels = LantavoNewTools.ReadEnumValue(appSettingsReader, "TraceLevels", _tracerSetting.TraceLevels);
			_tracerSetting.Tracing = LantavoNewTools.ReadNonEnumValue(appSettingsReader, "Tracing", _tracerSetting.Tracing);
			_tracerSetting.DebugOutput = LantavoNewTools.ReadNonEnumValue(appSettingsReader, "DebugOutput", _tracerSetting.DebugOutput);
			_tracerSetting.DirectFlush = LantavoNewTools.ReadNonEnumValue(appSettingsReader, "DirectFlush", _tracerSetting.DirectFlush);
			_tracerSetting.CountCalls = LantavoNewTools.ReadNonEnumValue(appSettingsReader, "CountCalls", _tracerSetting.CountCalls);
		}

		#endregion
	}

	/// <summary>
	/// This attribute declares that this class is of type LantavoTracerOutputDevice. The attribute instance should have the same name as in the property LantavoStartup.TraceOutputDevice.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)]
	internal sealed class LantavoTracerOutputDeviceAttribute : Attribute
	{
		/// <summary>
		/// Returns the type (name) of the device
		/// </summary>
		public string DeviceType { get; private set; }

		/// <summary>
		/// deviceType is the suffix of the "TraceDevice_" settings key for the marked class.
		/// </summary>
		public LantavoTracerOutputDeviceAttribute(string deviceType)
		{
		    DeviceType = deviceType;
		}
	}

	[LantavoTracerOutputDeviceAttribute("Tcp")]
	public class LantavoTracerTcpOutputDevice : ILantavoTracerOutputDevice, IDisposable
	{
		#region Fields

		private string _networkTraceHost;
		private int _networkTracePort;
		private NetworkStream _networkTraceStream;
		private StreamWriter _stream;
		private bool _disposed; // Flag: Has Dispose already been called?

		#endregion

		#region ILantavoTracerOutputDevice implementation

		public string Name{ get{ return "Tcp"; } }

		/// <summary>
		/// Host and port must be set first through SetParameter; a failed Connect lets its
		/// exception reach the caller.
		/// </summary>
		public void Open()
		{
			// create connection to host
			var socket = new Socket( AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp );
			try
			{
				socket.Connect( _networkTraceHost, _networkTracePort );
			}
			catch
			{
				// Disposing before rethrowing releases the socket and leaves both stream fields
				// unchanged.
				socket.Dispose();
				throw;
			}
			// ownsSocket: true makes closing the network stream also close the socket.
			_networkTraceStream = new NetworkStream( socket, ownsSocket: true );
			_stream = new StreamWriter( _networkTraceStream );
		}

		/// <summary>
		/// Each field is nulled in a finally block, so the device ends up non-writable even if a
		/// Close call throws.
		/// </summary>
		public void Close()
		{
			try
			{
				if( _networkTraceStream != null )
				{
					_networkTraceStream.Close();
				}
			}
			finally
			{
				_networkTraceStream = null;
			}
			try
			{
				if( _stream != null )
				{
					_stream.Close();
				}
			}
			finally
			{
				_stream = null;
			}
		}

		/// <summary>
		/// False before a successful Open, after Close, and once the network stream can no longer
		/// write.
		/// </summary>
		public bool IsWritable()
		{
			return(
					_networkTraceStream != null &&
					_stream != null &&
					_networkTraceStream.CanWrite
			);
		}

		public void WriteTrace( string trace )
		{
			try
			{
				// An IOException, such as a reset connection, closes the device instead of
				// propagating, and IsWritable then turns false.
				_stream.WriteLine( trace );
			}
			catch( IOException )
			{
				Close();
			}
		}

		public void Update() {}

		public void Flush()
		{
			try
			{
				_stream.Flush();
			}
			catch( IOException )
			{
				Close();
			}
		}

		/// <summary>
		/// These names match SetParameter case-insensitively.
		/// </summary>
		public string[] GetAvailableParameters()
		{
			return new[]
			{
				"Host",
				"Port",
			};
		}

		/// <summary>
		/// Unknown names are ignored. A non-numeric port such as "abc" makes Convert.ToInt32 throw
		/// FormatException, which during Initialize ends setup of the remaining devices.
		/// </summary>
		public void SetParameter( string name, object value )
		{
			if(name == null) throw new ArgumentNullException(LantavoNewToolsPortable.GetMemberName(() => name));
			switch( name.ToUpperInvariant() )
			{
				case "HOST":
					_networkTraceHost = Convert.ToString( value, CultureInfo.InvariantCulture );
					break;
				case "PORT":
					_networkTracePort = Convert.ToInt32( value, CultureInfo.InvariantCulture );
					break;
			}
		}

		#endregion

		#region IDisposable implementation

		/// <summary>
		/// _disposed turns repeated Dispose calls into no-ops, so Close runs at most once through
		/// this path.
		/// </summary>
		private void Dispose(bool disposing)
		{
			if (!_disposed)
			{
				// If disposing equals true, dispose all managed 
				// and unmanaged resources.
				if (disposing)
				{
					// Dispose managed resources.
					Close();
				}

				// Note disposing has been done.
				_disposed = true;
			}
		}

		[LantavoTraceEntryExitAttribute]
		public void Dispose()
		{
			Dispose(true);
			// This object will be cleaned up by the Dispose method.
			// Therefore, you should call GC.SupressFinalize to
			// take this object off the finalization queue 
			// and prevent finalization code for this object
			// from executing a second time.
			GC.SuppressFinalize(this);
		}

		#endregion
	}

	[LantavoTracerOutputDevice("Udp")]
	public sealed class LantavoTracerUdpOutputDevice : ILantavoTracerOutputDevice, IDisposable
	{
		#region Fields

		private string _networkTraceHost;
		private int _networkTracePort;
		private IPEndPoint _endPoint;
		private UdpClient _udpClient;
		private bool _disposed;       // Flag: Has Dispose already been called?

		#endregion

		#region ILantavoTracerOutputDevice implementation

		public string Name { get { return "Udp"; } }

		/// <summary>
		/// Uses the first address DNS returns, which may be IPv6, and creates the UdpClient for
		/// that address's family.
		/// </summary>
		public void Open()
		{
			// An empty address list throws IndexOutOfRangeException. Creating the client with the
			// address's family keeps it compatible with the endpoint, and no connection is made,
			// so Open succeeds even when nobody listens.
			IPAddress host = Dns.GetHostEntry(_networkTraceHost).AddressList[0];
			_endPoint = new IPEndPoint(host, _networkTracePort);
			_udpClient = new UdpClient(host.AddressFamily);
		}

		public void Close()
		{
			try
			{
			    if (_udpClient != null)
				{
					_udpClient.Close();
				}
			}
			finally
			{
				_udpClient = null;
			}
			// The endpoint is cleared together with the client, so a reused device must call Open
			// again.
			_endPoint = null;
		}

		public bool IsWritable()
		{
			// UDP is connectionless, so the device counts as writable as soon as Open has created
			// the client.
			return (_udpClient != null);
		}

		public void WriteTrace( string trace )
		{
			try
			{
				// Each trace goes out as a single UTF-8 datagram with no line terminator appended,
				// unlike the TCP device's WriteLine.
				byte[] messageBytes = Encoding.UTF8.GetBytes(trace);
				_udpClient.Send(messageBytes, messageBytes.Length, _endPoint);
			}
			catch( IOException )
			{
				Close();
			}
		}

		public void Update() {}

		/// <summary>
		/// Nothing is buffered, because Send transmits each datagram immediately.
		/// </summary>
		public void Flush() {}

		public string[] GetAvailableParameters()
		{
			return new[]
			{
				"Host",
				"Port",
			};
		}

		public void SetParameter(string name, object value)
		{
			if (name == null) throw new ArgumentNullException(LantavoNewToolsPortable.GetMemberName(() => name));
			switch (name.ToUpperInvariant())
			{
				case "HOST":
					_networkTraceHost = Convert.ToString(value, CultureInfo.InvariantCulture);
					break;
				case "PORT":
					_networkTracePort = Convert.ToInt32(value, CultureInfo.InvariantCulture);
					break;
			}
		}

		#endregion

		#region IDisposable implementation

		private void Dispose(bool disposing)
		{
			// Repeated Dispose calls do nothing after the first, which has already closed the
			// client.
			if (!_disposed)
			{
				// If disposing equals true, dispose all managed 
				// and unmanaged resources.
				if (disposing)
				{
					// Dispose managed resources.
					Close();
				}

				// Note disposing has been done.
				_disposed = true;
			}
		}

		[LantavoTraceEntryExitAttribute]
		public void Dispose()
		{
			Dispose(true);
			// This object will be cleaned up by the Dispose method.
			// Therefore, you should call GC.SupressFinalize to
			// take this object off the finalization queue 
			// and prevent finalization code for this object
			// from executing a second time.
			GC.SuppressFinalize(this);
		}

		#endregion
	}
}
