namespace De.DorraRo.Model
{
    /// <summary>
    /// An entity of the job database with a numeric ID.
    /// </summary>
    public interface ILantavoEntityId : ILantavoEntityId<long>
    {
    }
}
