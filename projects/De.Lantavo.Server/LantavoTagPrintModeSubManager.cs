/*
 * Seeds the default print-mode tags for a preset manager of LantavoPrintModeTag items kept in
 * printmode_tags.xml. The constructor hands the change kind, file name and options to the base
 * class. The base class must create SystemUserList before InitSystemList runs, because
 * InitSystemList adds nine Standard, active tags to it, each a graphics mode and quality mode pair
 * with a localized name.
 */
namespace De.Lantavo.Server {
    using System;

    using De.DorraRo;
    using De.DorraRo.Model;

    /// <summary>
    /// Default print-mode tags have Ids 1 to 9. Each is a pair of graphics mode and quality mode.
    /// </summary>
    internal sealed class LantavoTagPrintModeSubManager : LantavoPresetManager< LantavoPrintModeTag > {
        #region Construction and Initialization

        /// <summary>
        /// Ninject supplies both managers; the base call requires one active item at a time, passes
        /// null for the reader-writer lock and enables a user file next to the system list.
        /// </summary>
        [Ninject.Inject]
        public LantavoTagPrintModeSubManager( ILantavoSessionManager sessionManager, ILantavoSettingManager settingManager )
            : base( LantavoChanges.LantavoTagPrintMode, "printmode_tags.xml", sessionManager, settingManager, enforceOneActiveItem: true, readerWriterLock: null, userFileEnabled: true ) {
        }

        /// <summary>
        /// Adds entries in Id order 1 to 9, grouped by graphics mode: Lineart takes 1 to 3,
        /// Graphics 4 to 7, Photo 8 and 9.
        /// </summary>
        protected override void InitSystemList() {
            // Guard for call order: if the base class has not yet built SystemUserList, adding
            // entries would fail, so this throws InvalidOperationException instead.
            if (SystemUserList == null) {
                throw new InvalidOperationException( LantavoNewToolsPortable.ExceptionFormat( "{0} not already created", "SystemUserList" ) );
            }

            // SetLocalizedDisplayName is chained so the configured tag is what gets added. The
            // first argument is a resource key and the second is the fallback display name.
            SystemUserList.AddListEntry( new LantavoPrintModeTag {
                Id = 1,
                GraphicsMode = "Lineart",
                QualityMode = "Tech",
                IsActive = true,
                TagType = LantavoTagType.Standard
            }.SetLocalizedDisplayName( "PrintModeTag_LineTech_Name", "LineTech" ) );
            // Lineart pairs share the graphics mode and differ only in QualityMode, here Normal
            // between Tech at Id 1 and Quality at Id 3.
            SystemUserList.AddListEntry( new LantavoPrintModeTag {
                Id = 2,
                GraphicsMode = "Lineart",
                QualityMode = "Normal",
                IsActive = true,
                TagType = LantavoTagType.Standard
            }.SetLocalizedDisplayName( "PrintModeTag_LineNormal_Name", "LineNormal" ) );
            SystemUserList.AddListEntry( new LantavoPrintModeTag {
                Id = 3,
                GraphicsMode = "Lineart",
                QualityMode = "Quality",
                IsActive = true,
                TagType = LantavoTagType.Standard
            }.SetLocalizedDisplayName( "PrintModeTag_Lineart_Name", "LineQuality" ) );
            // Graphics is the only mode with four qualities: Draft, Normal, Quality and Tech, Ids
            // 4 through 7.
            SystemUserList.AddListEntry( new LantavoPrintModeTag {
                Id = 4,
                GraphicsMode = "Graphics",
                QualityMode = "Draft",
                IsActive = true,
                TagType = LantavoTagType.Standard
            }.SetLocalizedDisplayName( "PrintModeTag_GraphicDraft_Name", "GraphicDraft" ) );
            SystemUserList.AddListEntry( new LantavoPrintModeTag {
                Id = 5,
                GraphicsMode = "Graphics",
                QualityMode = "Normal",
                IsActive = true,
                TagType = LantavoTagType.Standard
            }.SetLocalizedDisplayName( "PrintModeTag_GraphicNormal_Name", "GraphicNormal" ) );
            SystemUserList.AddListEntry( new LantavoPrintModeTag {
                Id = 6,
                GraphicsMode = "Graphics",
                QualityMode = "Quality",
                IsActive = true,
                TagType = LantavoTagType.Standard
            }.SetLocalizedDisplayName( "PrintModeTag_GraphicQuality_Name", "GraphicQuality" ) );
            // Ids must stay unique and stable, because saved user lists refer to them.
            SystemUserList.AddListEntry( new LantavoPrintModeTag {
                Id = 7,
                GraphicsMode = "Graphics",
                QualityMode = "Tech",
                IsActive = true,
                TagType = LantavoTagType.Standard
            }.SetLocalizedDisplayName( "PrintModeTag_GraphicTech_Name", "PhotoTech" ) );
            // Photo has just two pairs, Normal and Quality; there is no Photo Draft or Photo Tech
            // entry in this list.
            SystemUserList.AddListEntry( new LantavoPrintModeTag {
                Id = 8,
                GraphicsMode = "Photo",
                QualityMode = "Normal",
                IsActive = true,
                TagType = LantavoTagType.Standard
            }.SetLocalizedDisplayName( "PrintModeTag_PhotoNormal_Name", "PhotoNormal" ) );
            // A further default would take Id 10, so existing Ids keep pointing at the same pair
            // in saved user lists.
            SystemUserList.AddListEntry( new LantavoPrintModeTag {
                Id = 9,
                GraphicsMode = "Photo",
                QualityMode = "Quality",
                IsActive = true,
                TagType = LantavoTagType.Standard
            }.SetLocalizedDisplayName( "PrintModeTag_PhotoQuality_Name", "PhotoQuality" ) );
        }

        #endregion Construction and Initialization
    }
}
