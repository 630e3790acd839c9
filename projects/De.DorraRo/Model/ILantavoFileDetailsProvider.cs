namespace De.DorraRo.Model
{
    /// <summary>
    /// Marks the provider of the file details (page sizes, file types) of job files.
    /// </summary>
    public interface ILantavoFileDetailsProvider
    {
    }
}
