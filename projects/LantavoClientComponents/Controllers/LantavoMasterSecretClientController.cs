namespace De.Lantavo.Client.Common.Controllers
{
    using System;
    using System.Threading.Tasks;

    using Ninject;

    using De.DorraRo;
    using De.DorraRo.Crypto;
    using De.DorraRo.Model;

    /// <summary>
    /// The helper class for the master secret
    /// </summary>
    public sealed class LantavoMasterSecretClientController : LantavoController, ILantavoMasterSecretEncryptionProvider, IDisposable
    {
        /// <summary>
        /// The strong random number generator for the salts
        /// </summary>
        private readonly LantavoStrongNumberProvider _strongRandomNumberProvider;

        /// <summary>
        /// The container class for many providers
        /// </summary>
        private readonly ILantavoProviders _providers;

        /// <summary>
        /// The execution helper for the public server master key query
        /// </summary>
        private readonly LantavoTaskExecutionHelper _executorUpdatePublicServerMasterKey;

        /// <summary>
        /// True if the instance was already disposed
        /// </summary>
        private bool _disposed;

        /// <summary>
        /// Gets the current session public server master key
        /// </summary>
        public string PublicServerMasterKey { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="LantavoMasterSecretClientController"/> class.
        /// </summary>
        /// <param name="communicationContext">
        /// The communication context.
        /// </param>
        /// <param name="changesManager">
        /// The changes manager.
        /// </param>
        /// <param name="connectionController">
        /// The connection controller.
        /// </param>
        /// <param name="providers">
        /// The container class for many providers
        /// </param>
        [Inject]
        [LantavoTraceEntryExit]
        public LantavoMasterSecretClientController(
            ILantavoCommunicationContext communicationContext,
            ILantavoChangesManager changesManager,
            ILantavoConnectionController connectionController,
            ILantavoProviders providers)
            : base(communicationContext, changesManager, connectionController)
        {
            if (providers == null)
            {
                throw new ArgumentNullException("providers");
            }

            // The random provider is built on the salt generator's crypto provider, and this
            // controller disposes it.
            var saltGenerator = new LantavoStandardSaltGenerator();
            _strongRandomNumberProvider = new LantavoStrongNumberProvider(saltGenerator.CryptoProvider);
            _providers = providers;
            _executorUpdatePublicServerMasterKey =
                new LantavoTaskExecutionHelper("UserAccountingController-UpdatePublicServerMasterKey").SetWorker(
                    this.UpdatePublicServerMasterKeyViaExecutionHelperAsync);
            // This instance registers itself as the shared encryption provider, so other users of
            // the providers container reach it from here on.
            _providers.MasterSecretEncryptionProvider = this;

            // Each UserClientPublicServerMasterKey change runs the executor, which reloads the key
            // from the server.
            FinalizeConstructor(
                null,
                new ChangeDictionary
                    {
                        { LantavoChanges.UserClientPublicServerMasterKey, _executorUpdatePublicServerMasterKey } 
                    },
                new LantavoTaskExecutionHelper[0]);           
        }

        public void UpdatePublicServerMasterKey(string key)
        {
            
        }

        public Tuple<string, string, byte[], byte[]> Encrypt(string plainText)
        {
            // A fresh 32-byte salt is drawn for every call, so two encryptions of the same text do
            // not share a salt.
            var salt = new byte[32];
            _strongRandomNumberProvider.GetBytes(salt);
            return Encrypt(plainText, salt);
        }

        public Tuple<string, string, byte[], byte[]> EncryptWithSessionSalt(string plainText)
        {
            // The current session salt is reused across calls, so results for equal plain texts
            // stay comparable within one session.
            return Encrypt(plainText, _providers.ChangingSessionSaltProvider.GetActualSalt());
        }

        public Tuple<string, string, byte[], byte[]> Encrypt(string plainText, byte[] salt)
        {
            // Both public overloads end up here, so a null session salt is rejected here as well.
            if (salt == null)
            {
                throw new ArgumentNullException("salt");
            }

            // PublicServerMasterKey is null until the change handler has run while logged on, and
            // it returns to null after a failed query or while logged off.
            var tmp = LantavoCryptoHelper.EncryptStringToBase64DhAesWithNonce(
                _strongRandomNumberProvider,
                plainText,
                PublicServerMasterKey,
                salt);

            // The nonce of the crypto helper comes third and the salt fourth, as the receiver
            // (LantavoMasterSecretServerProvider) reads them.
            return new Tuple<string, string, byte[], byte[]>(tmp.Item1, tmp.Item2, tmp.Item3, salt);
        }

        /// <summary>
        /// Read the public server master key from server via the service interface
        /// </summary>
        /// <returns>
        /// The public server master key or null in case of an error.
        /// </returns>
        private Task<string> GetPublicServerMasterKeyAsync()
        {
            try
            {
                // A fault inside the returned task is not caught here; only exceptions thrown
                // while starting the call take the fallback path.
                return CommunicationContext.ExecuteAsync(
                    service => service.ServiceGetPublicServerMasterKey(),
                    "service.ServiceGetPublicServerMasterKey()",
                    "GetPublicServerMasterKeyAsync");
            }
            catch (Exception exception)
            {
                LantavoTracer.TraceException(exception);
                // A completed null task lets the caller treat a start failure like a missing key.
                return LantavoTaskExtensions.CreateCompletedTask((string)null);
            }
        }

        private async Task UpdatePublicServerMasterKeyViaExecutionHelperAsync()
        {
            // While logged off, the service is not asked and the key is cleared, so a stale key
            // from an earlier session is not reused.
            PublicServerMasterKey = ConnectionController.IsLoggedOn ? await GetPublicServerMasterKeyAsync() : null;
        }

        /// <summary>
        /// Discards the instance and releases all ressources
        /// </summary>
        /// <param name="disposing">
        /// The disposing mode.
        /// </param>
        private void Dispose(bool disposing)
        {
            // Repeated Dispose calls are ignored after the first one.
            if (!_disposed)
            {
                if (disposing && (_strongRandomNumberProvider != null))
                {
                    _strongRandomNumberProvider.Dispose();
                }

                _disposed = true;
            }
        }

        /// <summary>
        /// Discards the instance and releases all ressources
        /// </summary>
        [LantavoTraceEntryExit]
        public void Dispose()
        {
            Dispose(true);
            // There is no finalizer here, so this call only keeps the usual dispose pattern.
            GC.SuppressFinalize(this);
        }
    }
}
