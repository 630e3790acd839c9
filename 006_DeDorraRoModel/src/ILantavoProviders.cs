namespace De.DorraRo.Model
{
    using De.DorraRo.Crypto;

    /// <summary>
    /// The providers a program registers once, handed to the model objects that need them.
    /// </summary>
    public interface ILantavoProviders
    {
        ILantavoUserAccountingProvider UserAccountingProvider { get; set; }

        ILantavoAccountingValidationProvider AccountingValidationProvider { get; set; }

        ILantavoSecurePrintingValidationProvider SecurePrintingValidationProvider { get; set; }

        ILantavoChangingSessionSalt ChangingSessionSaltProvider { get; set; }

        ILantavoMasterSecretEncryptionProvider MasterSecretEncryptionProvider { get; set; }

        ILantavoPageSizeProvider PageSizeProvider { get; set; }

        ILantavoPsPresetProvider PsPresetProvider { get; set; }

        ILantavoFoldingPresetProvider FoldingPresetProvider { get; set; }
    }
}
