namespace De.DorraRo.Model
{
    /// <summary>
    /// An entity with an ID of type <typeparamref name="TId"/>.
    /// </summary>
    public interface ILantavoEntityId<out TId>
    {
        TId Id { get; }
    }
}
