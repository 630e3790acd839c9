using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Reflection;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading;
using System.Threading.Tasks;
using De.DorraRo;
using De.DorraRo.Model;

namespace De.Lantavo.Client.Common
{
  /// <summary>
  /// The duplex channel to the server: a <see cref="DuplexChannelFactory{TChannel}"/> of <see cref="ILantavoService"/>
  /// whose callback instance is a <see cref="LantavoStandardServiceCallback"/> forwarding to the registered handlers.
  /// </summary>
  public class LantavoCommunicationContext : ILantavoCommunicationContext, IDisposable
  {
    private readonly object _channelLock = new object();
    private readonly ILantavoBindingFactory _bindingFactory;
    private readonly ILantavoAddressUriFactory _addressUriFactory;
    private readonly ILantavoClientOfflineServerManager _offlineServerManager;
    private readonly ILantavoProviders _providers;
    private readonly LantavoStandardServiceCallback _serviceCallback;
    private readonly List<EventHandler> _closedCallbacks = new List<EventHandler>();
    private readonly List<EventHandler> _faultedCallbacks = new List<EventHandler>();
    private readonly List<object> _callbackHandlers = new List<object>();

    private ILantavoClientConnectionSettingReadOnly _connectionSetting;
    private DuplexChannelFactory<ILantavoService> _channelFactory;
    private ILantavoService _service;
    private Timer _transportWatch;
    private const BindingFlags Internal = BindingFlags.Instance | BindingFlags.NonPublic;

    /// <summary>
    /// Initializes a new instance with the standard binding and address factories.
    /// </summary>
    public LantavoCommunicationContext(ILantavoProviders providers, ILantavoClientOfflineServerManager offlineServerManager)
      : this(new LantavoBindingFactory(), new LantavoAddressUriFactory(), providers, offlineServerManager)
    {
    }

    /// <summary>
    /// Initializes a new instance.
    /// </summary>
    public LantavoCommunicationContext(ILantavoBindingFactory bindingFactory, ILantavoAddressUriFactory addressUriFactory,
      ILantavoProviders providers, ILantavoClientOfflineServerManager offlineServerManager)
    {
      if (bindingFactory == null) throw new ArgumentNullException(nameof(bindingFactory));
      if (addressUriFactory == null) throw new ArgumentNullException(nameof(addressUriFactory));

      _bindingFactory = bindingFactory;
      _addressUriFactory = addressUriFactory;
      _providers = providers;
      _offlineServerManager = offlineServerManager;
      _serviceCallback = new LantavoStandardServiceCallback();
      _serviceCallback.InitializeServiceCallbackHandlers(null, null, null, null, null, null, null, null, null, null, null, _providers);
    }

    #region channel

    /// <inheritdoc />
    public IClientChannel CommunicationChannel
    {
      get { return _service as IClientChannel; }
    }

    /// <inheritdoc />
    public LantavoServerType ServerType
    {
      get { return (_connectionSetting != null && _connectionSetting.WorkingOffline) ? LantavoServerType.Offline : LantavoServerType.Online; }
    }

    /// <inheritdoc />
    public bool UpdateCommunicationLayerViaExistingChannelBuilderAndNewSetting(ILantavoClientConnectionSettingReadOnly connectionSetting, bool onlyIfChanged)
    {
      lock (_channelLock)
      {
        var valuesChanged = _connectionSetting == null || !LantavoClientConnectionSetting.ConnectionValueEquals(_connectionSetting, connectionSetting);
        if (onlyIfChanged && !valuesChanged)
        {
          return false;
        }

        var channel = CommunicationChannel;
        var channelUsable = channel != null && (channel.State == CommunicationState.Created || channel.State == CommunicationState.Opened);
        if (valuesChanged || !channelUsable)
        {
          _connectionSetting = connectionSetting == null ? null : new LantavoClientConnectionSetting(connectionSetting);
          CreateChannel();
        }

        return onlyIfChanged ? valuesChanged : CommunicationChannel != null;
      }
    }

    private void CreateChannel()
    {
      DropChannel();

      // Working offline, the channel leads to the offline server that runs inside this client; online it is not needed.
      if (ServerType.IsOffline())
      {
        _offlineServerManager?.StartOfflineServer(ServerType);
      }
      else
      {
        _offlineServerManager?.StopOfflineServer();
      }

      var binding = _bindingFactory.CreateBindingFor(_connectionSetting);
      var address = _addressUriFactory.CreateAddressFor(_connectionSetting);
      if (binding == null || address == null)
      {
        return;
      }

      _channelFactory = new DuplexChannelFactory<ILantavoService>(new InstanceContext(_serviceCallback), binding, new EndpointAddress(address));
      try
      {
        _service = _channelFactory.CreateChannel();
      }
      catch (Exception ex) when (LantavoNewTools.IsMono() && (ex is SocketException || ex is InvalidOperationException))
      {
        // Mono's net.tcp channel connects as it is created (the .NET Framework's as it opens), and Mono makes no duplex
        // net.pipe channel: a channel that cannot be made leaves none, so the log-on finds none ready.
        LantavoTracer.TraceWarning("Channel to {0} not created: {1}", address, ex.MessageAndType());
        return;
      }

      var channel = CommunicationChannel;
      channel.Closing += Channel_Closing;
      channel.Closed += Channel_Closed;
      channel.Faulted += Channel_Faulted;
      if (LantavoNewTools.IsMono())
      {
        channel.Opened += Channel_Opened;
      }
      LantavoTracer.TraceInfo("Channel to {0} created.", address);
    }

    private void DropChannel()
    {
      var channel = CommunicationChannel;
      if (channel != null)
      {
        channel.Closing -= Channel_Closing;
        channel.Closed -= Channel_Closed;
        channel.Faulted -= Channel_Faulted;
        channel.Opened -= Channel_Opened;
        channel.Abort();
      }
      _transportWatch?.Dispose();
      _transportWatch = null;
      if (_channelFactory != null)
      {
        _channelFactory.Abort();
      }
      _service = null;
      _channelFactory = null;
    }

    /// <summary>
    /// Mono's duplex client channel (the sender there) waits in its close for two events that its receive loop never
    /// sets, so every close, the log-off's too, timed out and stayed unclosed; they are set as the channel starts to close.
    /// </summary>
    private static void Channel_Closing(object sender, EventArgs e)
    {
      foreach (var name in new[] { "loop_handle", "finish_handle" })
      {
        (sender.GetType().GetField(name, Internal)?.GetValue(sender) as EventWaitHandle)?.Set();
      }
    }

    /// <summary>
    /// Mono's duplex client channel does not follow its transport: it stayed open after its server had gone. Under Mono the
    /// opened channel's TCP connection is watched, and once the server has ended it the channel faults, as it does on the
    /// .NET Framework.
    /// </summary>
    private void Channel_Opened(object sender, EventArgs e)
    {
      _transportWatch = new Timer(WatchTransport, sender, 1000, 1000);
    }

    private static void WatchTransport(object state)
    {
      var channel = (CommunicationObject)state;
      if (channel.State == CommunicationState.Opened && TransportEnded(channel))
      {
        // The replies that its requests wait for will not come (Mono would wait out their timeout): each gets a fault.
        var replies = channel.GetType().GetField("ReplyHandlerQueue", Internal)?.GetValue(channel) as Queue<Action<Message>>;
        while (replies?.Count > 0)
        {
          replies.Dequeue()(Message.CreateMessage(MessageVersion.Soap12WSAddressing10, MessageFault.CreateFault(new FaultCode("Receiver"), "The connection to the server has ended."), null));
        }
        typeof(CommunicationObject).GetMethod("Fault", Internal).Invoke(channel, null);
      }
    }

    // The socket reads its end (nothing left to read, or reset); a read of data is left to the channel's reading loop.
    private static bool TransportEnded(CommunicationObject channel)
    {
      try
      {
        var transport = channel.GetType().GetProperty("DuplexChannel", Internal)?.GetValue(channel);
        var socket = (transport?.GetType().GetProperty("TcpClient", Internal)?.GetValue(transport) as TcpClient)?.Client;
        return socket != null && socket.Poll(0, SelectMode.SelectRead) && socket.Receive(new byte[1], SocketFlags.Peek) == 0;
      }
      catch (SocketException ex)
      {
        return ex.SocketErrorCode == SocketError.ConnectionReset;
      }
      catch (ObjectDisposedException)
      {
        return false;
      }
    }

    private void Channel_Closed(object sender, EventArgs e)
    {
      RaiseAll(_closedCallbacks, sender, e);
    }

    private void Channel_Faulted(object sender, EventArgs e)
    {
      RaiseAll(_faultedCallbacks, sender, e);
    }

    private static void RaiseAll(List<EventHandler> handlers, object sender, EventArgs e)
    {
      EventHandler[] copy;
      lock (handlers)
      {
        copy = handlers.ToArray();
      }
      foreach (var handler in copy)
      {
        try
        {
          handler(sender, e);
        }
        catch (Exception ex)
        {
          LantavoTracer.TraceException(ex);
        }
      }
    }

    /// <inheritdoc />
    public void RegisterClosedCallback(EventHandler handler)
    {
      lock (_closedCallbacks)
      {
        _closedCallbacks.Add(handler);
      }
    }

    /// <inheritdoc />
    public void RegisterFaultedCallback(EventHandler handler)
    {
      lock (_faultedCallbacks)
      {
        _faultedCallbacks.Add(handler);
      }
    }

    /// <inheritdoc />
    public void RegisterServiceCallbackHandler(object handler)
    {
      lock (_callbackHandlers)
      {
        if (handler == null || _callbackHandlers.Contains(handler))
        {
          return;
        }
        _callbackHandlers.Add(handler);
        _serviceCallback.InitializeServiceCallbackHandlers(Find<ILantavoServiceCallbackFileDetail>(), Find<ILantavoServiceCallbackFileTransfer>(),
          Find<ILantavoServiceCallbackPrintServiceJob>(), Find<ILantavoServiceCallbackPrintServicePrinter>(), Find<ILantavoServiceCallbackChanges>(),
          Find<ILantavoServiceCallbackConnection>(), Find<ILantavoServiceCallbackJobManagement>(), Find<ILantavoServiceCallbackSetting>(),
          Find<ILantavoServiceCallbackMailbox>(), Find<ILantavoServiceCallbackSoftwareUpdate>(), Find<ILantavoServiceCallbackPowerManagement>(), _providers);
      }
    }

    // The handler registered first for an interface receives its callbacks.
    private T Find<T>() where T : class
    {
      foreach (var handler in _callbackHandlers)
      {
        var typed = handler as T;
        if (typed != null)
        {
          return typed;
        }
      }
      return null;
    }

    #endregion

    #region execute

    private readonly object _requestLock = new object();

    /// <inheritdoc />
    public T ExecuteNoCatch<T>(Func<ILantavoService, T> operation, string operationText = null, string caller = null)
    {
      var service = _service;
      if (service == null)
      {
        throw new CommunicationException("There is no channel to the server for {0}.".ExceptionFormat(operationText ?? caller));
      }
      if (!LantavoNewTools.IsMono())
      {
        return operation(service);
      }
      // One request at a time on the duplex channel: Mono's client hands the replies to the waiting requests in the
      // order the requests were sent, not by the request they answer.
      // A callback runs on the thread that reads the channel, so a request sent from inside it could not get its reply
      // before the callback returns: it is sent after the open request, whose reply it does not wait for.
      if (OperationContext.Current != null)
      {
        Task.Run(() => Execute(operation, operationText, caller));
        return default(T);
      }
      lock (_requestLock)
      {
        return operation(service);
      }
    }

    /// <inheritdoc />
    public void ExecuteNoCatch(Action<ILantavoService> operation, string operationText = null, string caller = null)
    {
      ExecuteNoCatch<object>(service => { operation(service); return null; }, operationText, caller);
    }

    /// <inheritdoc />
    public T Execute<T>(Func<ILantavoService, T> operation, string operationText = null, string caller = null)
    {
      try
      {
        return ExecuteNoCatch(operation, operationText, caller);
      }
      catch (Exception ex)
      {
        LantavoTracer.TraceExceptionMessageAndType(ex, "{0} failed ({1}).", operationText ?? "Service operation", caller);
        return default(T);
      }
    }

    /// <inheritdoc />
    public void Execute(Action<ILantavoService> operation, string operationText = null, string caller = null)
    {
      Execute<object>(service => { operation(service); return null; }, operationText, caller);
    }

    /// <inheritdoc />
    public Task<T> ExecuteAsync<T>(Func<ILantavoService, T> operation, string operationText = null, string caller = null)
    {
      return Task.Run(() => Execute(operation, operationText, caller));
    }

    /// <inheritdoc />
    public Task ExecuteAsync(Action<ILantavoService> operation, string operationText = null, string caller = null)
    {
      return Task.Run(() => Execute(operation, operationText, caller));
    }

    #endregion

    #region offline server data

    /// <inheritdoc />
    public bool? CopyImageFile(string sourcePath, LantavoTagType tagType, bool overwrite)
    {
      return _offlineServerManager?.CopyImageFile(sourcePath, tagType, overwrite);
    }

    /// <inheritdoc />
    public bool? WriteXmlFile<T>(T item)
    {
      return _offlineServerManager?.WriteXmlFile(item);
    }

    /// <inheritdoc />
    public bool? WriteXmlFile<T>(IEnumerable<T> items)
    {
      return _offlineServerManager?.WriteXmlFile(items);
    }

    /// <inheritdoc />
    public bool? WriteXmlFiles<T>(IEnumerable<T> items) where T : ILantavoListEntry
    {
      return _offlineServerManager?.WriteXmlFiles(items);
    }

    /// <inheritdoc />
    public bool? WriteCsvFile<T>(string fileNameSuffix, IEnumerable<T> items)
    {
      return _offlineServerManager?.WriteCsvFile(fileNameSuffix, items);
    }

    #endregion

    /// <summary>
    /// Closes the channel and stops the offline server.
    /// </summary>
    public void Dispose()
    {
      lock (_channelLock)
      {
        DropChannel();
        _offlineServerManager?.StopOfflineServer();
      }
    }
  }
}
