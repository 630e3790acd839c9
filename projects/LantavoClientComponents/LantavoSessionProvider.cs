using System;
using System.Linq;
using De.DorraRo;
using De.DorraRo.Crypto;

namespace De.Lantavo.Client.Common
{
    /// <summary>
    /// Class implements the ILantavoSessionProvider with the ILantavoChangingSessionSalt.
    /// </summary>
    public class LantavoSessionProvider : ILantavoSessionProvider, IDisposable
    {
        /// <summary>
        /// _changingSessionSalt
        /// </summary>
        private readonly ILantavoChangingSessionSalt _changingSessionSalt;

        /// <summary>
        /// Disposed objects
        /// </summary>
        private bool _disposed = false;

        /// <summary>
        /// Session salt lock object
        /// </summary>
        public object SessionSaltLock { get; }

        /// <summary>
        /// The SessionSalts
        /// </summary>
        public System.Collections.Generic.IEnumerable<byte[]> SessionSalts => _changingSessionSalt.SessionSalts;

        /// <summary>
        /// Initializes a new instance of the <see cref="LantavoSessionProvider"/> class.
        /// </summary>
        /// <param name="changingSessionSalt">Salt to create session tokens</param>
        /// <exception cref="ArgumentNullException"><paramref name="changingSessionSalt"/> is <see langword="null" />.</exception>
        [LantavoTraceEntryExit]
        public LantavoSessionProvider(ILantavoChangingSessionSalt changingSessionSalt)
        {
            // SessionSaltLock is taken from the salt source, so this provider and the source lock
            // on the same object.
            _changingSessionSalt = changingSessionSalt ?? throw new ArgumentNullException(nameof(changingSessionSalt));

            SessionSaltLock = changingSessionSalt.SessionSaltLock;
            _changingSessionSalt.SessionSaltChanged += PeriodicChangingSessionSalt_SessionSaltChanged;
        }

        /// <summary>
        /// Occurs when [session salt changed].
        /// </summary>
        public event EventHandler<EventArgs> SessionSaltChanged;

        /// <summary>
        /// Raises the event <see cref="SessionSaltChanged"/>.
        /// </summary>
        private void OnSessionSaltChanged()
        {
            // Other objects can subscribe here and get the salt change from the salt source passed
            // on.
            SessionSaltChanged.Raise(this, EventArgs.Empty);
        }

        /// <summary>
        /// Handles the SessionSaltChanged event of the PeriodicChangingSessionSalt control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void PeriodicChangingSessionSalt_SessionSaltChanged(object sender, EventArgs e)
        {
            try
            {
                // An exception thrown by a subscriber is traced and swallowed so it does not reach
                // the salt source that raised the event.
                OnSessionSaltChanged();
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// The actual session salt
        /// </summary>
        /// <returns>Actual session salt</returns>
        public byte[] GetSessionSalt()
        {
            return _changingSessionSalt.GetActualSalt();
        }

        /// <summary>
        /// Return the SessionToken build with given secret and actual SessionSalt
        /// </summary>
        /// <param name="secret">Secret to build the SessionToken </param>
        /// <returns>SessionToken</returns>
        [LantavoTraceEntryExit]
        public byte[] CreateActualSessionToken(byte[] secret)
        {
            // Synchronize on SessionSaltLock so that nobody is allowed to leave CreateActualSessionToken 
            // before CheckSessionToken has finished
            lock (SessionSaltLock)
            {
                // The current salt is read and the token built under the same lock, so the salt
                // cannot change in between.
                return CreateSessionToken(secret, _changingSessionSalt.GetActualSalt());
            }
        }

        /// <summary>
        /// Check sessionToken with secret can be build with one of the known sessionSalts. 
        /// </summary>
        /// <param name="sessionToken">SessionToken to check.</param>
        /// <param name="secret">Secret to build new SessionToken comparing with sessionToken.</param>
        /// <param name="sessionSalt">Null or SessionSalt to build SessionToken to check.</param>
        /// <returns>True if check is valid</returns>
        [LantavoTraceEntryExit]
        public bool CheckSessionToken(byte[] sessionToken, byte[] secret, ref byte[] sessionSalt)
        {
            var checkResult = false;

            // The lock is re-entered by the recursive call and by IsSessionSaltValid; Monitor
            // locks are re-entrant on the same thread, so this cannot deadlock.
            lock (SessionSaltLock)
            {
                // A null token or secret always yields false, and sessionSalt is then left
                // unchanged.
                if ((sessionToken != null) && (secret != null))
                {
                    if (sessionSalt != null)
                    {
                        LantavoTracer.TraceInfo("Check with known session salt");

                        // A salt that is no longer among the known salts fails even if it would
                        // have built the same token.
                        if (IsSessionSaltValid(sessionSalt))
                        {
                            var checkSessionToken = CreateSessionToken(secret, sessionSalt);
                            // If the salt was removed between this check and building the token,
                            // CreateSessionToken returns null and SequenceEqual throws
                            // ArgumentNullException.
                            checkResult = sessionToken.SequenceEqual(checkSessionToken);
                        }
                    }
                    else
                    {
                        LantavoTracer.TraceInfo("Check with unknown session salt");

                        // No session salt is known: all known session salts have to be checked
                        // This is the case after logging in after having been disconnected during a session.
                        if ((_changingSessionSalt.SessionSalts != null) && _changingSessionSalt.SessionSalts.Any())
                        {
                            foreach (var sessionSaltToCheck in _changingSessionSalt.SessionSalts)
                            {
                                LantavoTracer.TraceInfo("Check session salt..");

                                // Writing the candidate into the ref parameter sends the recursive
                                // call into the known-salt branch and gives the caller back the
                                // salt that matched.
                                sessionSalt = sessionSaltToCheck;

                                checkResult = CheckSessionToken(sessionToken, secret, ref sessionSalt);
                                if (checkResult)
                                {
                                    break;
                                }
                            }

                            if (!checkResult)
                            {
                                // When nothing matches, the caller gets null back and not the last
                                // salt that was tried.
                                sessionSalt = null;
                            }
                        }
                        else
                        {
                            LantavoTracer.TraceInfo("No valid session salts found");
                        }
                    }
                }
                else
                {
                    LantavoTracer.TraceInfo("SessionToken of Secret is null");
                }
            }


            if (checkResult)
            {
                // sessionSalt is not null here, because success is only possible once a salt has
                // been set.
                LantavoTracer.TraceInfo("CheckSessionToken() succeeded with SessionSalt=0x{0}", sessionSalt.ByteArrayToHexString());
            }
            else
            {
                LantavoTracer.TraceInfo("CheckSessionToken() failed");
            }

            return checkResult;
        }

        /// <summary>
        /// Gets whether the specified session salt valid.
        /// </summary>
        /// <param name="sessionSalt">Session Salt to check</param>
        /// <returns>True if valid, otherwise False.</returns>
        [LantavoTraceEntryExit]
        public bool IsSessionSaltValid(byte[] sessionSalt)
        {
            lock (SessionSaltLock)
            {
                var checkResult = false;

                if ((_changingSessionSalt.SessionSalts != null) && (sessionSalt != null))
                {
                    // Salts are compared by their content, not by reference. Null entries would
                    // throw here.
                    checkResult = _changingSessionSalt.SessionSalts.FirstOrDefault(x => x.SequenceEqual(sessionSalt)) != null;
                }

                return checkResult;
            }
        }

        /// <summary>
        /// Return the SessionToken build with secret and given SessionSalt
        /// </summary>
        /// <param name="secret">Secret</param>
        /// <param name="sessionSalt">Sessionsalt</param>
        /// <returns>SessionToken built with given secret and sessionSalt</returns>
        [LantavoTraceEntryExit]
        private byte[] CreateSessionToken(byte[] secret, byte[] sessionSalt)
        {
            // Salts that are not known produce a null token, not an exception.
            if (IsSessionSaltValid(sessionSalt))
            {
                return LantavoNewTools.CreateToken(sessionSalt, secret);
            }

            return null;
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources
        /// </summary>
        /// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    // Unsubscribing before FinalSalt means no salt-changed event from the final
                    // step reaches this provider's subscribers.
                    _changingSessionSalt.SessionSaltChanged -= PeriodicChangingSessionSalt_SessionSaltChanged;
                    // FinalSalt runs only on an explicit Dispose; there is no finalizer, so a
                    // provider that is not disposed never calls it.
                    _changingSessionSalt.FinalSalt();
                }
                _disposed = true;
            }
        }

        /// <summary>
        /// Dispose object
        /// </summary>
        [LantavoTraceEntryExit]
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
