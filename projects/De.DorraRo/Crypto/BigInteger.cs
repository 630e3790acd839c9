using System;
using System.Globalization;
using System.Text;

namespace De.DorraRo.Crypto
{
    /// <summary>
    /// A big integer for the Diffie-Hellman key exchange (see <see cref="LantavoDiffieHellman"/>):
    /// text in any radix up to 36, modular power, pseudo primes; <see cref="Reset"/> clears the value.
    /// </summary>
    public sealed class BigInteger
    {
        private const string _DIGITS = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ";

        private System.Numerics.BigInteger _value;

        public BigInteger(long value)
        {
            _value = value;
        }

        /// <summary>
        /// Parses a number written in the radix (2 to 36, digits 0-9 and A-Z, case ignored).
        /// </summary>
        public BigInteger(string value, int radix)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }
            if (radix < 2 || radix > _DIGITS.Length)
            {
                throw new ArgumentOutOfRangeException("radix");
            }

            var text = value.Trim().ToUpperInvariant();
            var negative = text.StartsWith("-", StringComparison.Ordinal);
            if (negative)
            {
                text = text.Substring(1);
            }
            if (text.Length == 0)
            {
                throw new FormatException("No digits.");
            }

            var result = System.Numerics.BigInteger.Zero;
            foreach (var c in text)
            {
                var digit = _DIGITS.IndexOf(c);
                if (digit < 0 || digit >= radix)
                {
                    throw new FormatException(string.Format(CultureInfo.InvariantCulture, "'{0}' is no digit of radix {1}.", c, radix));
                }
                result = result * radix + digit;
            }

            _value = negative ? -result : result;
        }

        private BigInteger(System.Numerics.BigInteger value)
        {
            _value = value;
        }

        public static implicit operator BigInteger(long value)
        {
            return new BigInteger(value);
        }

        public static bool operator ==(BigInteger left, BigInteger right)
        {
            if (ReferenceEquals(left, right))
            {
                return true;
            }
            if (ReferenceEquals(left, null) || ReferenceEquals(right, null))
            {
                return false;
            }
            return left._value == right._value;
        }

        public static bool operator !=(BigInteger left, BigInteger right)
        {
            return !(left == right);
        }

        public override bool Equals(object obj)
        {
            return this == (obj as BigInteger);
        }

        public override int GetHashCode()
        {
            return _value.GetHashCode();
        }

        /// <summary>
        /// (this ^ exponent) mod modulus.
        /// </summary>
        public BigInteger ModPow(BigInteger exponent, BigInteger modulus)
        {
            return new BigInteger(System.Numerics.BigInteger.ModPow(_value, exponent._value, modulus._value));
        }

        /// <summary>
        /// The magnitude as bytes, most significant first, without leading zeros.
        /// </summary>
        public byte[] GetBytes()
        {
            var littleEndian = System.Numerics.BigInteger.Abs(_value).ToByteArray();
            var length = littleEndian.Length;
            while (length > 1 && littleEndian[length - 1] == 0)
            {
                length--;
            }

            var result = new byte[length];
            for (var i = 0; i < length; i++)
            {
                result[i] = littleEndian[length - 1 - i];
            }
            return result;
        }

        /// <summary>
        /// Sets the value to zero (so it does not stay in memory).
        /// </summary>
        public void Reset()
        {
            _value = System.Numerics.BigInteger.Zero;
        }

        public string ToString(int radix)
        {
            if (radix < 2 || radix > _DIGITS.Length)
            {
                throw new ArgumentOutOfRangeException("radix");
            }
            if (_value.IsZero)
            {
                return "0";
            }

            var rest = System.Numerics.BigInteger.Abs(_value);
            var sb = new StringBuilder();
            while (!rest.IsZero)
            {
                sb.Insert(0, _DIGITS[(int)(rest % radix)]);
                rest /= radix;
            }
            if (_value.Sign < 0)
            {
                sb.Insert(0, '-');
            }
            return sb.ToString();
        }

        public override string ToString()
        {
            return ToString(10);
        }

        /// <summary>
        /// A random probable prime of the number of bits (Miller-Rabin test with confidence rounds).
        /// </summary>
        public static BigInteger GenPseudoPrime(int bits, int confidence, LantavoStrongNumberProvider rng)
        {
            if (bits < 2)
            {
                throw new ArgumentOutOfRangeException("bits");
            }
            if (rng == null)
            {
                throw new ArgumentNullException("rng");
            }

            while (true)
            {
                var candidate = RandomBits(bits, rng) | System.Numerics.BigInteger.One | (System.Numerics.BigInteger.One << (bits - 1));
                if (IsProbablePrime(candidate, confidence, rng))
                {
                    return new BigInteger(candidate);
                }
            }
        }

        private static System.Numerics.BigInteger RandomBits(int bits, LantavoStrongNumberProvider rng)
        {
            var bytes = new byte[(bits + 7) / 8 + 1];
            rng.GetBytes(bytes);
            bytes[bytes.Length - 1] = 0; // positive
            var value = new System.Numerics.BigInteger(bytes);
            return value & ((System.Numerics.BigInteger.One << bits) - 1);
        }

        private static bool IsProbablePrime(System.Numerics.BigInteger n, int rounds, LantavoStrongNumberProvider rng)
        {
            if (n < 4)
            {
                return n == 2 || n == 3;
            }
            if (n.IsEven)
            {
                return false;
            }

            var d = n - 1;
            var s = 0;
            while (d.IsEven)
            {
                d >>= 1;
                s++;
            }

            var bits = (int)Math.Ceiling(System.Numerics.BigInteger.Log(n, 2));
            for (var round = 0; round < Math.Max(1, rounds); round++)
            {
                System.Numerics.BigInteger a;
                do
                {
                    a = RandomBits(bits, rng);
                }
                while (a < 2 || a > n - 2);

                var x = System.Numerics.BigInteger.ModPow(a, d, n);
                if (x.IsOne || x == n - 1)
                {
                    continue;
                }

                var composite = true;
                for (var r = 1; r < s && composite; r++)
                {
                    x = System.Numerics.BigInteger.ModPow(x, 2, n);
                    composite = x != n - 1;
                }
                if (composite)
                {
                    return false;
                }
            }
            return true;
        }
    }
}
