namespace De.DorraRo.Model
{
    using System;

    /// <summary>
    /// The deep copy function of a model type, registered once at start; without one the copy is made
    /// by a data contract round trip.
    /// </summary>
    public static class LantavoDeepCloneHelper<T> where T : class
    {
        private static Func<T, T> _deepClone;

        public static void Initialize(Func<T, T> deepClone)
        {
            if (deepClone == null)
            {
                throw new ArgumentNullException(nameof(deepClone));
            }

            _deepClone = deepClone;
        }

        public static T DeepClone(T source)
        {
            var deepClone = _deepClone;
            return deepClone != null ? deepClone(source) : LantavoDataContractCloner.Clone(source);
        }
    }
}
