namespace De.Lantavo.Tests.Foundation
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using De.DorraRo.Crypto;
    using De.DorraRo.Model;
    using Xunit;

    /// <summary>
    /// The master secret and the session salts of the server: a password encrypted by a client
    /// decrypts on the server, also after a restart; session salts change and the last one stays valid.
    /// </summary>
    public class MasterSecretTests : IDisposable
    {
        private readonly string _dataDirectory = Path.Combine(Path.GetTempPath(), "LantavoMasterSecretTests", Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(_dataDirectory))
            {
                Directory.Delete(_dataDirectory, true);
            }
        }

        [Fact]
        public void APasswordEncryptedByTheClientDecryptsOnTheServerAlsoAfterARestart()
        {
            var saltGenerator = new LantavoStandardSaltGenerator();
            using (var sessionSalt = new LantavoPeriodicChangingSessionSalt(_dataDirectory, null, saltGenerator))
            using (var server = new LantavoMasterSecretServerProvider(_dataDirectory, saltGenerator, sessionSalt))
            using (var client = new LantavoMasterSecretClientProvider(saltGenerator, sessionSalt))
            {
                client.UpdatePublicServerMasterKey(server.PublicServerMasterKey);
                var credential = new LantavoCredential { Password = "pa55word" };
                credential.SetEncryptedPassword(client);
                Assert.Null(credential.Password);
                Assert.NotEqual("pa55word", credential.PasswordEncrypted);

                using (var restartedServer = new LantavoMasterSecretServerProvider(_dataDirectory, saltGenerator, sessionSalt))
                {
                    Assert.Equal(server.PublicServerMasterKey, restartedServer.PublicServerMasterKey);
                    credential.SetDecryptedPassword(restartedServer);
                }

                Assert.Equal("pa55word", credential.Password);
            }
        }

        [Fact]
        public void ANewSessionSaltComesFirstAndThePreviousStaysValid()
        {
            using (var changed = new ManualResetEventSlim())
            using (var sessionSalt = new LantavoPeriodicChangingSessionSalt(_dataDirectory, TimeSpan.FromSeconds(5), new LantavoStandardSaltGenerator()))
            {
                var first = sessionSalt.GetActualSalt();
                List<byte[]> salts = null;
                byte[] actual = null;
                sessionSalt.SessionSaltChanged += (sender, e) =>
                {
                    sessionSalt.FinalSalt();
                    lock (sessionSalt.SessionSaltLock)
                    {
                        // Under load a second tick may already run: only the first change is looked at.
                        if (salts == null)
                        {
                            salts = sessionSalt.SessionSalts.ToList();
                            actual = sessionSalt.GetActualSalt();
                            changed.Set();
                        }
                    }
                };
                Assert.True(changed.Wait(TimeSpan.FromSeconds(60)));

                Assert.Equal(2, salts.Count);
                Assert.Equal(first, salts[1]);
                Assert.Equal(actual, salts[0]);

                List<byte[]> saved;
                lock (sessionSalt.SessionSaltLock)
                {
                    saved = sessionSalt.SessionSalts.ToList();
                }
                using (var restarted = new LantavoPeriodicChangingSessionSalt(_dataDirectory, null, new LantavoStandardSaltGenerator()))
                {
                    Assert.Equal(saved, restarted.SessionSalts.ToList());
                }
            }
        }
    }
}
