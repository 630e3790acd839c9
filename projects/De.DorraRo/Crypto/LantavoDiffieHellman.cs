/*
 * Runs a Diffie-Hellman exchange over the project's BigInteger type. Messages are four base-36
 * fields, "version|g|prime|value", joined by '|'. The initiator calls GenerateRequest(), which
 * picks prime and secret and publishes g^secret mod prime through ToString;
 * GetPrivateRepresentation returns the same fields with the secret instead, so
 * GenerateRequest(string) can restore that state later. The responder passes the request to
 * GenerateResponse, which derives the shared key and puts its own public value in ToString. The
 * initiator hands that value to HandleResponse, which derives the same key and clears the working
 * numbers. GetKey returns a copy of the key, which Reset and Dispose leave in place.
 */
using System;
using System.Globalization;
using System.Text;

namespace De.DorraRo.Crypto
{
    public sealed class LantavoDiffieHellman : IDisposable
    {
        #region Attributes

        private static readonly BigInteger VERSION = new BigInteger(1); // no zero here
        /// <summary>
        /// Base 36 is used both when numbers are written into the '|'-separated fields and when
        /// they are parsed back.
        /// </summary>
        private const int RADIX = 36;
        private const int CONFIDENCE = 30;
        /// <summary>
        /// Generator used for every request built by GenerateRequest().
        /// </summary>
        private const int G_VALUE = 5;
        private const int VERSION_INDEX = 0;
        private const int G_INDEX = 1;
        private const int PRIME_INDEX = 2;
        /// <summary>
        /// The fourth field holds the public value in public strings, and the secret in strings
        /// from GetPrivateRepresentation.
        /// </summary>
        private const int MINE_OR_GIVEN_INDEX = 3;
        private const int NUMBER_OF_FIELDS = 4;

        private readonly LantavoStrongNumberProvider _strongRng = null;
        /// <summary>
        /// True only when the constructor created the provider itself. Dispose releases only a
        /// provider the object owns.
        /// </summary>
        private readonly bool _strongRngOwner = false;
        /// <summary>
        /// Bit size of both the generated prime and the secret. Constructors without a bits
        /// argument keep 256.
        /// </summary>
        private readonly int _bits = 256;
        private BigInteger _prime;
        private BigInteger _g;
        private BigInteger _mine;
        private byte[] _key = null;
        private string _representation = null;
        private bool _disposed = false;

        #endregion

        #region Properties

        /// <summary>
        /// Returns a copy, so callers can change or zero it without touching _key. An empty key
        /// yields null. _key is null until GenerateResponse or HandleResponse has run, and the
        /// Length check then throws NullReferenceException.
        /// </summary>
        public byte[] GetKey()
        {
            byte[] copiedKey;
            if (_key.Length != 0)
            {
                copiedKey = new byte[_key.Length];

                Array.Copy(_key, copiedKey, _key.Length);
            }
            else
            {
                copiedKey = null;
            }
            return copiedKey;
        }

        #endregion // Properties

        #region Construction

        /// <summary>
        /// Creates and owns a fresh LantavoStrongNumberProvider, which Dispose later releases.
        /// </summary>
        public LantavoDiffieHellman()
        {
            _strongRngOwner = true;
            _strongRng = new LantavoStrongNumberProvider();
        }
        public LantavoDiffieHellman(int bits)
        {
            if (bits <= 0)
            {
                throw new ArgumentException("Value must be larger then 0!", "bits");
            }
            _strongRngOwner = true;
            _strongRng = new LantavoStrongNumberProvider();
            _bits = bits;
        }

        /// <summary>
        /// Uses the caller's provider without owning it, so Dispose leaves it open.
        /// </summary>
        public LantavoDiffieHellman(LantavoStrongNumberProvider strongRng)
        {
            if (strongRng == null)
            {
                throw new ArgumentNullException("strongRng");
            }
            _strongRngOwner = false;
            _strongRng = strongRng;
        }

        public LantavoDiffieHellman(LantavoStrongNumberProvider strongRng, int bits)
        {
            if (strongRng == null)
            {
                throw new ArgumentNullException("strongRng");
            }
            if (bits <= 0)
            {
                throw new ArgumentException("Value must be larger then 0!", "bits");
            }
            _strongRngOwner = false;
            _strongRng = strongRng;
            _bits = bits;
        }

        #endregion // Construction

        #region Public Methods

        /// <summary>
        /// Restores the initiator's state from a private string. Split, the field count and the
        /// version are checked before any number is used.
        /// </summary>
        public LantavoDiffieHellman GenerateRequest(string initial)
        {
            if (initial == null)
            {
                throw new ArgumentNullException("initial");
            }

            string[] parts = initial.Split(new char[] { '|' });

            if (parts.Length != NUMBER_OF_FIELDS)
            {
                throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "String must consist of {0} parts", NUMBER_OF_FIELDS), "initial");
            }

            BigInteger receivedVersion = new BigInteger(parts[VERSION_INDEX], RADIX);
            if (receivedVersion != VERSION)
            {
                throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "Unexpected version! {0} but expected {1}", receivedVersion, VERSION));
            }

            BigInteger g = new BigInteger(parts[G_INDEX], RADIX);
            BigInteger prime = new BigInteger(parts[PRIME_INDEX], RADIX);
            // The fourth field is taken as this side's secret, so the input must come from
            // GetPrivateRepresentation.
            BigInteger mine = new BigInteger(parts[MINE_OR_GIVEN_INDEX], RADIX);
            // Recomputes g^secret mod prime and sets the public four-field representation again.
            return GenerateRequest(g, prime, mine);
        }

        public LantavoDiffieHellman GenerateRequest()
        {
            // Uses g = 5, plus a fresh prime and a fresh secret, each a pseudo-prime of _bits bits
            // tested with confidence 30.
            return GenerateRequest(G_VALUE, BigInteger.GenPseudoPrime(_bits, CONFIDENCE, _strongRng), BigInteger.GenPseudoPrime(_bits, CONFIDENCE, _strongRng));
        }

        public string GetPrivateRepresentation()
        {
            return GenerateRepresentation(_g, _prime, _mine);
        }

        public LantavoDiffieHellman GenerateResponse(string request)
        {
            if (request == null)
            {
                throw new ArgumentNullException("request");
            }

            string[] parts = request.Split(new char[] { '|' });

            if (parts.Length != NUMBER_OF_FIELDS)
            {
                throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "String must consist of {0} parts", NUMBER_OF_FIELDS), "request");
            }

            BigInteger receivedVersion = new BigInteger(parts[VERSION_INDEX], RADIX);
            if (receivedVersion != VERSION)
            {
                throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "Unexpected version! {0} but expected {1}", receivedVersion, VERSION));
            }

            BigInteger g = new BigInteger(parts[G_INDEX], RADIX);
            BigInteger prime = new BigInteger(parts[PRIME_INDEX], RADIX);
            // The responder's secret is generated fresh on every call and never appears in any
            // output.
            BigInteger mine = BigInteger.GenPseudoPrime(_bits, CONFIDENCE, _strongRng);
            BigInteger other = new BigInteger(parts[MINE_OR_GIVEN_INDEX], RADIX);

            // Rejects g or the peer's value when it is not already reduced below prime, is 0, or
            // squares to 1 mod prime (that is 1 or prime - 1). For example, a value of prime - 1
            // is refused.
            if (IsDegenerate(g, prime) || IsDegenerate(other, prime))
            {
                throw new ArgumentException("Unexpected value!", "request");
            }

            // Shared key = peerValue^secret mod prime, the same number the initiator gets in
            // HandleResponse.
            BigInteger rest = other.ModPow(mine, prime);
            _key = rest.GetBytes();

            BigInteger partKey = g.ModPow(mine, prime);

            // Unlike a request, the response is only the bare base-36 public value, with no
            // version or '|' fields.
            _representation = partKey.ToString(RADIX);

            // Tidy
            other.Reset();
            // Clears the local numbers once the key bytes and representation have been taken. The
            // instance's _g, _prime and _mine are not changed.
            rest.Reset();
            g.Reset();
            mine.Reset();
            prime.Reset();
            partKey.Reset();
            return this;
        }

        /// <summary>
        /// Needs a prior GenerateRequest on this instance, so that _mine and _prime are set.
        /// </summary>
        public void HandleResponse(string response)
        {
            if (response == null)
            {
                throw new ArgumentNullException("response");
            }

            if (string.IsNullOrWhiteSpace(response))
            {
                throw new ArgumentException("Unexpected value!", "response");
            }

            BigInteger other = new BigInteger(response, RADIX);
            // peerValue^secret mod prime, which equals the responder's shared key.
            BigInteger rest = other.ModPow(_mine, _prime);

            _key = rest.GetBytes();

            // Tidy
            other.Reset();
            rest.Reset();

            // Clears prime, secret, g and the representation, so a second HandleResponse on the
            // same object cannot run. The key stays available through GetKey.
            Reset();
        }

        /// <summary>
        /// Zeroes and drops the working numbers and the representation. _key is deliberately kept.
        /// </summary>
        public void Reset()
        {
            if (_prime != null)
            {
                _prime.Reset();
            }
            if (_mine != null)
            {
                _mine.Reset();
            }
            if (_g != null)
            {
                _g.Reset();
            }

            _prime = null;
            _mine = null;
            _g = null;
            _representation = null;
        }

        public override string ToString()
        {
            return _representation;
        }

        #endregion

        #region Private Helper Methods

        private LantavoDiffieHellman GenerateRequest(BigInteger g, BigInteger prime, BigInteger mine)
        {
            // Stores the given numbers as they are, so the later Reset zeroes these very objects.
            _g = g;
            _prime = prime;
            _mine = mine;

            BigInteger partKey = _g.ModPow(_mine, _prime);

            // The fourth field here is the public value g^secret mod prime, not the secret.
            _representation = GenerateRepresentation(_g, _prime, partKey);

            partKey.Reset();

            return this;
        }

        private static bool IsDegenerate(BigInteger value, BigInteger prime)
        {
            // ModPow with exponent 1 reduces value modulo prime. A result different from value
            // means value was not below prime.
            BigInteger reduced = value.ModPow(new BigInteger(1), prime);
            return reduced != value || reduced == new BigInteger(0)
                || value.ModPow(new BigInteger(2), prime) == new BigInteger(1);
        }

        private static string GenerateRepresentation(BigInteger g, BigInteger prime, BigInteger partKey)
        {
            // Returns null when any input is null, e.g. GetPrivateRepresentation after Reset.
            if (g != null && prime != null && partKey != null)
            {
                StringBuilder sb = new StringBuilder();

                for (int i = 0; i < NUMBER_OF_FIELDS; i++)
                {
                    switch (i)
                    {
                        case VERSION_INDEX:
                            sb.Append(VERSION.ToString(RADIX));
                            break;
                        case G_INDEX:
                            sb.Append(g.ToString(RADIX));
                            break;
                        case PRIME_INDEX:
                            sb.Append(prime.ToString(RADIX));
                            break;
                        case MINE_OR_GIVEN_INDEX:
                            sb.Append(partKey.ToString(RADIX));
                            break;
                    }
                    // Adds a separator between fields only, so "a|b|c|d" has no trailing '|'.
                    if (i < (NUMBER_OF_FIELDS - 1))
                    {
                        sb.Append("|");
                    }
                }
                return sb.ToString();
            }
            return null;
        }
        #endregion


        private void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    // Clears the working numbers, but _key remains readable through GetKey after
                    // disposal.
                    this.Reset();

                    if (_strongRng != null && _strongRngOwner)
                    {
                        _strongRng.Dispose();
                    }
                }

                _disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true); //I am calling you from Dispose, it's safe
            GC.SuppressFinalize(this); //Hey, GC: don't bother calling finalize later
        }
    }
}
