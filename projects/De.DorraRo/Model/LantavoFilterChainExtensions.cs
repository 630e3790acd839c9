namespace De.DorraRo.Model
{
    /// <summary>
    /// Extension methods of <see cref="LantavoFilterChain"/>.
    /// </summary>
    public static class LantavoFilterChainExtensions
    {
        /// <summary>
        /// Creates the missing filters of a chain and returns the chain, so that it can be used
        /// in one expression: <c>new TFilterChain().CreateFilters()</c>.
        /// </summary>
        public static TFilterChain CreateFilters<TFilterChain>(this TFilterChain filterChain)
            where TFilterChain : LantavoFilterChain
        {
            filterChain?.CreateMissingFilters();
            return filterChain;
        }

        /// <summary>
        /// True when both chains have the same filters with the same values (ids and the chain's type are not
        /// compared); two missing chains are equal.
        /// </summary>
        public static bool ContentEquals(this LantavoFilterChain filterChain, LantavoFilterChain other)
        {
            return ContentXml(filterChain) == ContentXml(other);
        }

        private static string ContentXml(LantavoFilterChain filterChain)
        {
            if (filterChain == null)
                return null;
            var chain = new LantavoFilterChain();
            LantavoDataContractCloner.CopyDataMembers(LantavoDataContractCloner.Clone(filterChain), chain);
            return System.Text.RegularExpressions.Regex.Replace(LantavoDataContractCloner.ToXml(chain), "<Id>[^<]*</Id>", string.Empty);
        }
    }
}
