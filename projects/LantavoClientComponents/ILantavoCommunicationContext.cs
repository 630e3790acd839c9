using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Threading.Tasks;
using De.DorraRo;
using De.DorraRo.Model;

namespace De.Lantavo.Client.Common
{
  /// <summary>
  /// The client's channel to the server: it builds the duplex channel for the active connection
  /// setting, runs service operations on it and passes the server's callbacks to the registered
  /// handlers.
  /// </summary>
  public interface ILantavoCommunicationContext
  {
    /// <summary>
    /// Gets the current channel; null before a connection setting was applied.
    /// </summary>
    IClientChannel CommunicationChannel { get; }

    /// <summary>
    /// Gets the type of the server the channel leads to.
    /// </summary>
    LantavoServerType ServerType { get; }

    /// <summary>
    /// Applies the connection setting: a new channel is built when its connection values differ
    /// from the current ones or the current channel cannot be used any more.
    /// </summary>
    /// <param name="connectionSetting">The connection setting.</param>
    /// <param name="onlyIfChanged">true: returns whether the connection values changed; false: returns whether a channel is ready.</param>
    bool UpdateCommunicationLayerViaExistingChannelBuilderAndNewSetting(ILantavoClientConnectionSettingReadOnly connectionSetting, bool onlyIfChanged);

    /// <summary>
    /// Registers a handler called when a channel is closed.
    /// </summary>
    void RegisterClosedCallback(EventHandler handler);

    /// <summary>
    /// Registers a handler called when a channel faults.
    /// </summary>
    void RegisterFaultedCallback(EventHandler handler);

    /// <summary>
    /// Registers an object for each service callback interface it implements.
    /// </summary>
    void RegisterServiceCallbackHandler(object handler);

    /// <summary>
    /// Runs a service operation; a failure is traced and gives the default value.
    /// </summary>
    T Execute<T>(Func<ILantavoService, T> operation, string operationText = null, string caller = null);

    /// <summary>
    /// Runs a service operation; a failure is traced.
    /// </summary>
    void Execute(Action<ILantavoService> operation, string operationText = null, string caller = null);

    /// <summary>
    /// Runs a service operation; a failure is thrown to the caller.
    /// </summary>
    T ExecuteNoCatch<T>(Func<ILantavoService, T> operation, string operationText = null, string caller = null);

    /// <summary>
    /// Runs a service operation; a failure is thrown to the caller.
    /// </summary>
    void ExecuteNoCatch(Action<ILantavoService> operation, string operationText = null, string caller = null);

    /// <summary>
    /// Runs a service operation on a worker thread; a failure is traced and gives the default value.
    /// </summary>
    Task<T> ExecuteAsync<T>(Func<ILantavoService, T> operation, string operationText = null, string caller = null);

    /// <summary>
    /// Runs a service operation on a worker thread; a failure is traced.
    /// </summary>
    Task ExecuteAsync(Action<ILantavoService> operation, string operationText = null, string caller = null);

    /// <summary>
    /// Copies an image file into the offline server's data; no value if there is no offline server.
    /// </summary>
    bool? CopyImageFile(string sourcePath, LantavoTagType tagType, bool overwrite);

    /// <summary>
    /// Writes the item for the offline server; no value if there is no offline server.
    /// </summary>
    bool? WriteXmlFile<T>(T item);

    /// <summary>
    /// Writes the items for the offline server; no value if there is no offline server.
    /// </summary>
    bool? WriteXmlFile<T>(IEnumerable<T> items);

    /// <summary>
    /// Writes the list entries for the offline server; no value if there is no offline server.
    /// </summary>
    bool? WriteXmlFiles<T>(IEnumerable<T> items) where T : ILantavoListEntry;

    /// <summary>
    /// Writes the items as csv for the offline server; no value if there is no offline server.
    /// </summary>
    bool? WriteCsvFile<T>(string fileNameSuffix, IEnumerable<T> items);
  }
}
