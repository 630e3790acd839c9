namespace De.DorraRo.Model
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Compares entries by their id.
    /// </summary>
    public sealed class LantavoIdComparer<T> : IEqualityComparer<T> where T : class
    {
        private readonly Func<T, long> _id;

        public LantavoIdComparer(Func<T, long> id)
        {
            this._id = id;
        }

        public bool Equals(T x, T y)
        {
            return x == null || y == null ? x == y : this._id(x) == this._id(y);
        }

        public int GetHashCode(T obj)
        {
            return obj == null ? 0 : this._id(obj).GetHashCode();
        }
    }
}
