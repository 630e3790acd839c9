namespace De.DorraRo.Model
{
    /// <summary>
    /// Marks the provider of the media sizes of the targets.
    /// </summary>
    public interface ILantavoMediaSizeProvider
    {
    }
}
