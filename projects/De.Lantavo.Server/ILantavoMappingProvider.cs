namespace De.Lantavo.Server
{
    public interface ILantavoMappingProvider<in TIn, out TOut>
    {
        /// <summary>
        /// Maps the input instance to a new instance of TOut type.
        /// </summary>
        TOut Map(TIn arg);
    }
}
