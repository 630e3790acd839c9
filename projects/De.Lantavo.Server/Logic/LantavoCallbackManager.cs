/*
 * Gives the server one way to reach connected clients. Every lookup goes through the injected
 * session manager, and whatever that manager or the callback throws is rewrapped as an
 * InvalidOperationException whose message carries the client ID or client type. The sealed class
 * fixes the channel type to ILantavoServiceCallback for injection. Execute gets a checked,
 * non-null channel through GetCallbackChannel and then runs the caller's delegate on it, while
 * Ping does only the lookup. The Try methods rely on that single exception type to turn failures
 * into a false result.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using De.DorraRo;
using Ninject;

namespace De.Lantavo.Server.Logic
{
    /// <summary>
    /// Adds and removes callbacks
    /// </summary>
    public sealed class LantavoCallbackManager : LantavoCallbackManager<ILantavoServiceCallback>, ILantavoCallbackManager
    {
        /// <summary>
        /// Ninject picks this constructor, which hands the non-generic session manager to the
        /// generic base.
        /// </summary>
        [Inject]
        public LantavoCallbackManager(ILantavoSessionManager sessionManager)
            : base(sessionManager)
        { }
    }

    /// <summary>
    /// Adds and removes callbacks
    /// </summary>
    public class LantavoCallbackManager<TChannel> : ILantavoCallbackManager<TChannel>, IDisposable
    {
        #region CTORs, Properties, Fields

        /// <summary>
        /// Source of all session data and channels; set once in the constructor and never replaced.
        /// </summary>
        private ILantavoSessionManager<TChannel> _sessionManager;

        public LantavoCallbackManager(ILantavoSessionManager<TChannel> sessionManager)
        {
            if (sessionManager == null) throw new ArgumentNullException("sessionManager");

            _sessionManager = sessionManager;
        }

        #endregion

        #region GetClientIds/Type

        /// <summary>
        /// Builds a new list of the IDs of all sessions of the given type. An
        /// ObjectDisposedException from the session manager becomes an InvalidOperationException
        /// naming the type. Any other InvalidOperationException is swallowed, so the caller gets
        /// the IDs collected so far, possibly none.
        /// </summary>
        public IEnumerable<Guid> GetClientIds(LantavoClientTypes clientType)
        {
            if (_disposed) throw new ObjectDisposedException(GetType().FullName);

            var clientIds = new List<Guid>();
            try
            {
                foreach (var sessionInfo in _sessionManager.GetClientsByType(clientType))
                {
                    clientIds.Add(sessionInfo.ClientId);
                }
            }
            catch (ObjectDisposedException exception)
            {
                // ObjectDisposedException derives from InvalidOperationException, so this handler
                // must stay ahead of the next one, or a disposed session manager would be
                // swallowed silently as well.
                throw NewInvalidOperationClientTypeException("The ClientIds could not be got.", clientType, exception);
            }
            catch (InvalidOperationException)
            { }

            return clientIds;
        }

        /// <summary>
        /// Reads the client type from the session info. Disposal, invalid-operation, argument and
        /// null-reference failures, including a null session info, all surface as one
        /// InvalidOperationException naming the client ID.
        /// </summary>
        public LantavoClientTypes GetClientType(Guid clientId)
        {
            if (_disposed) throw new ObjectDisposedException(GetType().FullName);

            try
            {
                return _sessionManager.GetSessionInfo(clientId).ClientType;
            }
            catch (ObjectDisposedException exception)
            {
                throw NewInvalidOperationClientIdException("The ClientType could not be got.", clientId, exception);
            }
            catch (InvalidOperationException exception)
            {
                throw NewInvalidOperationClientIdException("The ClientType could not be got.", clientId, exception);
            }
            catch (ArgumentException exception)
            {
                throw NewInvalidOperationClientIdException("The ClientType could not be got.", clientId, exception);
            }
            catch (NullReferenceException exception)
            {
                throw NewInvalidOperationClientIdException("The ClientType could not be got.", clientId, exception);
            }
        }

        /// <summary>
        /// Returns false instead of throwing for every InvalidOperationException. That includes the
        /// ObjectDisposedException raised when this manager is disposed, while other exception
        /// types still propagate.
        /// </summary>
        public bool TryGetClientType(Guid clientId, out LantavoClientTypes clientType)
        {
            try
            {
                clientType = GetClientType(clientId);
                return true;
            }
            catch (InvalidOperationException)
            { }

            clientType = default(LantavoClientTypes);
            return false;
        }

        #endregion

        #region Ping

        /// <summary>
        /// Checks reachability only by resolving a non-null callback channel; nothing is sent to
        /// the client.
        /// </summary>
        public void Ping(Guid clientId)
        {
            if (_disposed) throw new ObjectDisposedException(GetType().FullName);

            GetCallbackChannel(clientId);
        }

        public bool TryPing(Guid clientId)
        {
            try
            {
                Ping(clientId);
                return true;
            }
            catch (InvalidOperationException)
            { }
            return false;
        }

        #endregion

        #region Execute

        /// <summary>
        /// Only timeout and communication failures from the delegate are rewrapped with the client
        /// ID, and any other exception it throws passes through unchanged. Failures in getting the
        /// channel already arrive as InvalidOperationExceptions from GetCallbackChannel.
        /// </summary>
        public void Execute(Guid clientId, Action<TChannel> method)
        {
            if (_disposed) throw new ObjectDisposedException(GetType().FullName);
            if (method == null) throw new ArgumentNullException("method");

            var callbackChannel = GetCallbackChannel(clientId);

            try
            {
                method(callbackChannel);
            }
            catch (TimeoutException exception)
            {
                throw NewInvalidOperationClientIdException("A timeout error occurred.", clientId, exception);
            }
            catch (CommunicationException exception)
            {
                throw NewInvalidOperationClientIdException("A communication error occurred.", clientId, exception);
            }
        }

        /// <summary>
        /// Same flow as the Action overload, but passes back the delegate's result.
        /// </summary>
        public TReturn Execute<TReturn>(Guid clientId, Func<TChannel,TReturn> method)
        {
            if (_disposed) throw new ObjectDisposedException(GetType().FullName);
            if (method == null) throw new ArgumentNullException("method");

            var callbackChannel = GetCallbackChannel(clientId);

            try
            {
                return method(callbackChannel);
            }
            catch (TimeoutException exception)
            {
                throw NewInvalidOperationClientIdException("A timeout error occurred.", clientId, exception);
            }
            catch (CommunicationException exception)
            {
                throw NewInvalidOperationClientIdException("A communication error occurred.", clientId, exception);
            }
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Resolves the channel and turns the four caught failure types, and a null result, into an
        /// InvalidOperationException naming the client ID.
        /// </summary>
        private TChannel GetCallbackChannel(Guid clientId)
        {
            TChannel callbackChannel;
            try
            {
                callbackChannel = _sessionManager.GetCallbackChannel(clientId);
            }
            catch (ObjectDisposedException exception)
            {
                throw NewInvalidOperationClientIdException("The CallbackChannel could not be got.", clientId, exception);
            }
            catch (InvalidOperationException exception)
            {
                throw NewInvalidOperationClientIdException("The CallbackChannel could not be got.", clientId, exception);
            }
            catch (ArgumentException exception)
            {
                throw NewInvalidOperationClientIdException("The CallbackChannel could not be got.", clientId, exception);
            }
            catch (NullReferenceException exception)
            {
                throw NewInvalidOperationClientIdException("The CallbackChannel could not be got.", clientId, exception);
            }

            // A null channel gets a synthetic NullReferenceException as inner exception, so it
            // keeps the same outer type as the lookup failures.
            if (callbackChannel == null)
            {
                throw NewInvalidOperationClientIdException("The CallbackChannel could not be got.", clientId, new NullReferenceException(LantavoNewToolsPortable.ExceptionFormat("The CallbackChannel is null.")));
            }

            return callbackChannel;
        }

        private static InvalidOperationException NewInvalidOperationClientIdException(string explanation, Guid clientId, Exception innerException)
        {
            return new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat("{0} [Client-ID '{1}']", explanation, clientId), innerException);
        }

        private static InvalidOperationException NewInvalidOperationClientTypeException(string explanation, LantavoClientTypes clientType, Exception innerException)
        {
            return new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat("{0} [Client-Type '{1}']", explanation, clientType), innerException);
        }
            
        #endregion

        #region IDisposable

        private bool _disposed;

        /// <summary>
        /// Only sets the flag; the session manager is not disposed here, and the disposing argument
        /// changes nothing.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                _disposed = true;
            }
        }

        [LantavoTraceEntryExit]
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
