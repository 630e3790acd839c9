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
    }
}
