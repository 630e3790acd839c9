namespace De.DorraRo
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// An equality comparer that compares objects by a value taken from them (e.g. their id).
    /// </summary>
    /// <typeparam name="T">The compared type.</typeparam>
    /// <typeparam name="TKey">The type of the value compared.</typeparam>
    public class LantavoTransformationComparer<T, TKey> : IEqualityComparer<T>
    {
        private readonly Func<T, TKey> _transformation;

        /// <summary>
        /// Initializes a new instance of the <see cref="LantavoTransformationComparer{T, TKey}"/> class.
        /// </summary>
        /// <param name="transformation">Takes the compared value from a non-null object.</param>
        public LantavoTransformationComparer(Func<T, TKey> transformation)
        {
            this._transformation = transformation ?? throw new ArgumentNullException(nameof(transformation));
        }

        /// <inheritdoc />
        public bool Equals(T x, T y)
        {
            if (x == null || y == null)
            {
                return x == null && y == null;
            }

            return EqualityComparer<TKey>.Default.Equals(this._transformation(x), this._transformation(y));
        }

        /// <inheritdoc />
        public int GetHashCode(T obj)
        {
            var key = obj == null ? default(TKey) : this._transformation(obj);
            return key == null ? 0 : EqualityComparer<TKey>.Default.GetHashCode(key);
        }
    }
}
