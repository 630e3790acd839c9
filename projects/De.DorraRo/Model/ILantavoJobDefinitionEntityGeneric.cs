namespace De.DorraRo.Model
{
    /// <summary>
    /// A job definition entity of type <typeparamref name="T"/>.
    /// </summary>
    public interface ILantavoJobDefinitionEntity<T> : ILantavoJobDefinitionEntity
        where T : class
    {
        /// <summary>
        /// Gives every object of the graph that still has a temporary (negative) ID a final one, and every missing value
        /// without ID (size, rectangle, identifier) its default, as the job storage needs them.
        /// </summary>
        void FixTemporaryIdsOnObjectGraph();
    }
}
