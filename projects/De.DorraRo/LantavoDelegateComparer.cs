namespace De.DorraRo
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// An equality comparer that compares by a delegate. Hash codes do not follow the delegate, so all
    /// objects share one and every comparison goes through <see cref="Equals(T, T)"/>.
    /// </summary>
    /// <typeparam name="T">The compared type.</typeparam>
    public class LantavoDelegateComparer<T> : IEqualityComparer<T>
    {
        private readonly Func<T, T, bool> _equals;

        /// <summary>
        /// Initializes a new instance of the <see cref="LantavoDelegateComparer{T}"/> class.
        /// </summary>
        /// <param name="equals">Tells whether two non-null objects are equal.</param>
        public LantavoDelegateComparer(Func<T, T, bool> equals)
        {
            this._equals = equals ?? throw new ArgumentNullException(nameof(equals));
        }

        /// <inheritdoc />
        public bool Equals(T x, T y)
        {
            if (x == null || y == null)
            {
                return x == null && y == null;
            }

            return this._equals(x, y);
        }

        /// <inheritdoc />
        public int GetHashCode(T obj)
        {
            return 0;
        }
    }
}
