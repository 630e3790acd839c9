namespace De.DorraRo.Model
{
    /// <summary>
    /// Fetches the source file of a job file that a preview is made from.
    /// </summary>
    public interface ILantavoPreviewSourceProvider
    {
        void DownloadSourceForJobFile(LantavoJobFile jobFile);
    }
}
