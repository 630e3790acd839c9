namespace De.DorraRo.Model
{
    /// <summary>
    /// Gives the colour profiles (ICC/ICM files) known to the server.
    /// </summary>
    public interface ILantavoColorProfileProvider : ILantavoListEntryProvider<LantavoColorProfile>
    {
    }
}
