namespace De.DorraRo.Model
{
    using System.Collections.ObjectModel;

    /// <summary>
    /// Checks the session salts that secure printing tokens are made from.
    /// </summary>
    public interface ILantavoSecurePrintingValidationProvider
    {
        bool IsSessionSaltValid(byte[] sessionSalt);

        /// <summary>
        /// The secure printing modes a job may use.
        /// </summary>
        ObservableCollection<LantavoSecurePrintingMode> AllowedSecurePrintingModes { get; }
    }
}
