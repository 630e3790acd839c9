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

        ILantavoWorkflowSettingsProvider WorkflowSettingProvider { get; set; }

        ILantavoTargetProvider TargetProvider { get; set; }

        ILantavoMediaSizeProvider MediaSizeProvider { get; set; }

        ILantavoFileDetailsProvider FileDetailsProvider { get; set; }

        ILantavoPreviewProvider PreviewProvider { get; set; }

        ILantavoPreviewSourceProvider PreviewSourceProvider { get; set; }

        ILantavoStampPresetProvider StampPresetProvider { get; set; }

        ILantavoListEntryProvider<LantavoFileFormatOutputPreset> FileFormatOutputPresetProvider { get; set; }

        ILantavoListEntryProvider<LantavoFoldingPreset> FoldingPresetProvider { get; set; }

        ILantavoListEntryProvider<LantavoFontEntry> FontPresetProvider { get; set; }
    }
}
