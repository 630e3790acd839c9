namespace De.DorraRo.Model
{
    /// <summary>
    /// Whether a comparison of output file settings takes the "confirm on submission" flags into account.
    /// </summary>
    public enum ConfirmOnSubmissionHandling
    {
        Compare,
        Ignore
    }
}
