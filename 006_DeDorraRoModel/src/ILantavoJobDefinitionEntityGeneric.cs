namespace De.DorraRo.Model
{
    /// <summary>
    /// A job definition entity of type <typeparamref name="T"/>.
    /// </summary>
    public interface ILantavoJobDefinitionEntity<T> : ILantavoJobDefinitionEntity
        where T : class
    {
        /// <summary>
        /// Gives every object of the graph that still has a temporary (negative) ID a final one.
        /// </summary>
        void FixTemporaryIdsOnObjectGraph();
    }
}
