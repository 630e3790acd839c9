namespace De.DorraRo.Model
{
    using De.DorraRo.Crypto;

    /// <summary>
    /// Holds the providers a program registers once (server or client), for the model objects that need them.
    /// </summary>
    public class LantavoProviders : ILantavoProviders
    {
        public ILantavoUserAccountingProvider UserAccountingProvider { get; set; }

        public ILantavoAccountingValidationProvider AccountingValidationProvider { get; set; }

        public ILantavoSecurePrintingValidationProvider SecurePrintingValidationProvider { get; set; }

        public ILantavoChangingSessionSalt ChangingSessionSaltProvider { get; set; }

        public ILantavoMasterSecretEncryptionProvider MasterSecretEncryptionProvider { get; set; }

        public ILantavoPageSizeProvider PageSizeProvider { get; set; }

        public ILantavoPsPresetProvider PsPresetProvider { get; set; }

        public ILantavoWorkflowSettingsProvider WorkflowSettingProvider { get; set; }

        public ILantavoTargetProvider TargetProvider { get; set; }

        public ILantavoMediaSizeProvider MediaSizeProvider { get; set; }

        public ILantavoFileDetailsProvider FileDetailsProvider { get; set; }

        public ILantavoPreviewProvider PreviewProvider { get; set; }

        public ILantavoPreviewSourceProvider PreviewSourceProvider { get; set; }

        public ILantavoStampPresetProvider StampPresetProvider { get; set; }

        public ILantavoListEntryProvider<LantavoFileFormatOutputPreset> FileFormatOutputPresetProvider { get; set; }

        public ILantavoListEntryProvider<LantavoFoldingPreset> FoldingPresetProvider { get; set; }

        public ILantavoListEntryProvider<LantavoFontEntry> FontPresetProvider { get; set; }
    }
}
