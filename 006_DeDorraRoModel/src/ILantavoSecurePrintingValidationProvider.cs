namespace De.DorraRo.Model
{
    /// <summary>
    /// Checks the session salts that secure printing tokens are made from.
    /// </summary>
    public interface ILantavoSecurePrintingValidationProvider
    {
        bool IsSessionSaltValid(byte[] sessionSalt);
    }
}
