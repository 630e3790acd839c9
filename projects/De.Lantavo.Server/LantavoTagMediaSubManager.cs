/*
 * Media-tag sub-manager. It configures its preset base with the LantavoTagMedia change kind, the
 * file name media_tags.xml, enforcement of one active item, no shared lock and a user file, and it
 * supplies the built-in media tags. The public constants give the ids of some of those built-in
 * tags by name.
 */
namespace De.Lantavo.Server {
    using System;
    using De.DorraRo;
    using De.DorraRo.Model;

    internal sealed class LantavoTagMediaSubManager : LantavoPresetManager< LantavoTag > {
        #region Fields

        /// <summary>
        /// Equal to the Id of the built-in Bond tag, 1.
        /// </summary>
        public const int DefaultTagMediaModeId = 1;

        /// <summary>
        /// Each constant matches the Id of a built-in tag in InitSystemList: Bond 1, Plain 2,
        /// Coated 3, Vellum 5, Film 6, Glossy 9. Changing an Id there without changing the constant
        /// makes the two disagree. Ids 4, 7, 8 and 10 to 13 have no constant.
        /// </summary>
        public const int MediaTagBond = 1;

        public const int MediaTagPlain = 2;

        public const int MediaTagCoated = 3;

        public const int MediaTagVellum = 5;

        public const int MediaTagFilm = 6;

        public const int MediaTagGlossy = 9;

        #endregion Fields


        #region Construction and Initialization
        /// <summary>
        /// Passes null for readerWriterLock, so no lock is shared from here; the other settings go
        /// to the LantavoPresetManager base as written.
        /// </summary>
        [Ninject.Inject]
        public LantavoTagMediaSubManager( ILantavoSessionManager sessionManager, ILantavoSettingManager settingManager )
            : base( LantavoChanges.LantavoTagMedia, "media_tags.xml", sessionManager, settingManager, enforceOneActiveItem: true, readerWriterLock: null, userFileEnabled: true ) {
        }

        /// <summary>
        /// Requires SystemUserList to exist already; if it does not, this throws
        /// InvalidOperationException rather than failing on a null reference.
        /// </summary>
        protected override void InitSystemList() {
            if (SystemUserList == null) {
                throw new InvalidOperationException( LantavoNewToolsPortable.ExceptionFormat( "{0} not already created", "SystemUserList" ) );
            }

            // Thirteen standard tags, all active, are added with ids 1 to 13 in ascending order.
            // Each LocalizationKey follows the pattern Tag_<DisplayName>_Name, and the result of
            // AddListEntry is not checked.
            SystemUserList.AddListEntry( new LantavoTag {
                Id = 1,
                DisplayName = "Bond",
                LocalizationKey = "Tag_Bond_Name",
                IsActive = true,
                TagType = LantavoTagType.Standard
            } );
            SystemUserList.AddListEntry( new LantavoTag {
                Id = 2,
                DisplayName = "Plain",
                LocalizationKey = "Tag_Plain_Name",
                IsActive = true,
                TagType = LantavoTagType.Standard
            } );
            SystemUserList.AddListEntry( new LantavoTag {
                Id = 3,
                DisplayName = "Coated",
                LocalizationKey = "Tag_Coated_Name",
                IsActive = true,
                TagType = LantavoTagType.Standard
            } );
            SystemUserList.AddListEntry( new LantavoTag {
                Id = 4,
                DisplayName = "HeavyCoated",
                LocalizationKey = "Tag_HeavyCoated_Name",
                IsActive = true,
                TagType = LantavoTagType.Standard
            } );
            SystemUserList.AddListEntry( new LantavoTag {
                Id = 5,
                DisplayName = "Vellum",
                LocalizationKey = "Tag_Vellum_Name",
                IsActive = true,
                TagType = LantavoTagType.Standard
            } );
            SystemUserList.AddListEntry( new LantavoTag {
                Id = 6,
                DisplayName = "Film",
                LocalizationKey = "Tag_Film_Name",
                IsActive = true,
                TagType = LantavoTagType.Standard
            } );
            SystemUserList.AddListEntry( new LantavoTag {
                Id = 7,
                DisplayName = "GlossyFilm",
                LocalizationKey = "Tag_GlossyFilm_Name",
                IsActive = true,
                TagType = LantavoTagType.Standard
            } );
            SystemUserList.AddListEntry( new LantavoTag {
                Id = 8,
                DisplayName = "MatteFilm",
                LocalizationKey = "Tag_MatteFilm_Name",
                IsActive = true,
                TagType = LantavoTagType.Standard
            } );
            SystemUserList.AddListEntry( new LantavoTag {
                Id = 9,
                DisplayName = "Glossy",
                LocalizationKey = "Tag_Glossy_Name",
                IsActive = true,
                TagType = LantavoTagType.Standard
            } );
            SystemUserList.AddListEntry( new LantavoTag {
                Id = 10,
                DisplayName = "SemiGlossy",
                LocalizationKey = "Tag_SemiGlossy_Name",
                IsActive = true,
                TagType = LantavoTagType.Standard
            } );
            SystemUserList.AddListEntry( new LantavoTag {
                Id = 11,
                DisplayName = "Backlit",
                LocalizationKey = "Tag_Backlit_Name",
                IsActive = true,
                TagType = LantavoTagType.Standard
            } );
            SystemUserList.AddListEntry( new LantavoTag {
                Id = 12,
                DisplayName = "Outdoor",
                LocalizationKey = "Tag_Outdoor_Name",
                IsActive = true,
                TagType = LantavoTagType.Standard
            } );
            // The last built-in tag; 13 is the highest id added here.
            SystemUserList.AddListEntry( new LantavoTag {
                Id = 13,
                DisplayName = "Adhesive",
                LocalizationKey = "Tag_Adhesive_Name",
                IsActive = true,
                TagType = LantavoTagType.Standard
            } );
        }

        #endregion
    }
}
