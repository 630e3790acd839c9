using De.DorraRo;
using System;
using System.Collections.Generic;

namespace De.Lantavo.Server
{
    /// <summary>
    /// This interface is intended to provide an encapsulated view onto the underlying client registry to the server.
    /// </summary>
    public interface ILantavoCallbackManager<TChannel>
    {
        /// <summary>
        /// Provides all connected client ids of a given client type.
        /// </summary>
        IEnumerable<Guid> GetClientIds(LantavoClientTypes clientType);

        /// <summary>
        /// Provides the client type of a given client id if it exists in the registry. Otherwise it throws an exception.
        /// </summary>
        LantavoClientTypes GetClientType(Guid clientId);

        /// <summary>
        /// Provides the client type of a given client id if it exists in the registry.
        /// </summary>
        bool TryGetClientType(Guid clientId, out LantavoClientTypes clientType);

        /// <summary>
        /// Pings the callback channel of a given client id if it exists in the registry. Otherwise it throws an exception.
        /// </summary>
        void Ping(Guid clientId);

        /// <summary>
        /// Pings the callback channel of a given client id if it exists in the registry.
        /// </summary>
        bool TryPing(Guid clientId);

        /// <summary>
        /// Executes a given action (aka. callback method) on the given callback channel of a client.
        /// </summary>
        void Execute(Guid clientId, Action<TChannel> method);

        /// <summary>
        /// Executes a given function (aka. callback method) on the given callback channel of a client.
        /// </summary>
        TReturn Execute<TReturn>(Guid clientId, Func<TChannel, TReturn> method);
    }
}
