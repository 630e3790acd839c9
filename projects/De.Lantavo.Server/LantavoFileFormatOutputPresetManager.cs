/*
 * Builds the seven built-in file format output presets that the base preset manager keeps in its
 * system list. The constructor only passes the change category, the XML file name and the injected
 * session and setting managers up to the base class. InitSystemList needs SystemUserList to exist
 * before it runs. For each format in turn, it fills a new LantavoFileFormatOutputSetting with an
 * output format, per-colour-mode compression and the fields that ask for confirmation. It then
 * wraps the setting in an active, system-tagged preset with a fixed id and icon, gives it a
 * localized name and adds the result to SystemUserList.
 */
using De.DorraRo;
using De.DorraRo.Model;
using Ninject;
using System;

namespace De.Lantavo.Server
{
	/// <summary>
	/// Manages the file format output presets: default JPEG, TIFF, TIFF RLE, PDF, PDF/A, DWF, CAL-G4
	/// </summary>
	public class LantavoFileFormatOutputPresetManager : LantavoPresetManager<LantavoFileFormatOutputPreset>, ILantavoListEntryProvider<LantavoFileFormatOutputPreset>
	{
        //ID's for system presets
	    private const Int32 JPEG_PRESET_ID = 1;
	    /// <summary>
	    /// Each id from 1 to 7 is given to exactly one preset in InitSystemList, and the presets
	    /// are added in that id order; the two TIFF presets share an icon and an image format, so
	    /// their id and name are what tell them apart.
	    /// </summary>
	    private const Int32 TIFF_PRESET_ID = 2;
	    private const Int32 TIFF_RLE_PRESET_ID = 3;
	    private const Int32 PDF_PRESET_ID = 4;
        private const Int32 PDFA_PRESET_ID = 5;
	    private const Int32 DWF_PRESET_ID = 6;
	    private const Int32 CALG4_PRESET_ID = 7;

		/// <summary>
		/// Constructor
		/// </summary>
		[Inject]
		public LantavoFileFormatOutputPresetManager(ILantavoSessionManager sessionManager, ILantavoSettingManager settingManager)
			: base(LantavoChanges.FileFormatOutputPresets, "file_format_output_presets.xml", sessionManager, settingManager, true, null, true)
		{
			// do nothing
		}

		/// <summary>
		/// Create the default system file format output presets
		/// </summary>
		protected override void InitSystemList()
		{
			// If SystemUserList is still null, an InvalidOperationException naming it is thrown
			// before any preset is built, so no partial list is left behind.
			if (SystemUserList == null)
			{
				throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat("{0} not yet created", "SystemUserList"));
			}

			//Create JPEG format output file

			var jpegPresetSetting = new LantavoFileFormatOutputSetting();

			// JPEG preset: mono images get no compression, while gray and color images use JPEG
			// compression with the value 80.
			jpegPresetSetting.ImageDataFormat = LantavoImageDataOutputFormat.Jpeg;
			jpegPresetSetting.FileCompressionMono.Method = LantavoFileCompressionMethod.None;
			jpegPresetSetting.FileCompressionGray.Method = LantavoFileCompressionMethod.Jpeg;
			jpegPresetSetting.FileCompressionColor.Method = LantavoFileCompressionMethod.Jpeg;
			jpegPresetSetting.FileCompressionGray.Value = 80;
			jpegPresetSetting.FileCompressionColor.Value = 80;
            // No compression setting asks for confirmation; unlike the TIFF, PDF and DWF presets,
            // this one configures no document fields such as Title or Author.
            jpegPresetSetting.FileCompressionMono.ConfirmOnSubmission = false;
            jpegPresetSetting.FileCompressionGray.ConfirmOnSubmission = false;
            jpegPresetSetting.FileCompressionColor.ConfirmOnSubmission = false;

            // Each preset is active, tagged as a system entry, and carries its fixed id and a
            // file-type icon; the filled setting object goes in through the constructor.
            var jpegListEntry = new LantavoFileFormatOutputPreset(jpegPresetSetting)
            {
                Id = JPEG_PRESET_ID,
                IsActive = true,
                TagType = LantavoTagType.System,
                IconKey = LantavoOutputFileTypeIconKey.File_JPEG
            };
		    // The object returned by SetLocalizedDisplayName, given a resource key and a default
		    // name, is what gets added to the list, not jpegListEntry itself.
		    var jpegPreset = jpegListEntry.SetLocalizedDisplayName("FileFormatPreset_JPEG_Name", "JPEG");

            SystemUserList.AddListEntry(jpegPreset);

			// End of: Create JPEG format output file            

			var tiffPresetSetting = new LantavoFileFormatOutputSetting();

			// TIFF preset: mono images use Group4, gray and color use JPEG with the value 80, the
			// same compression the PDF and PDF/A presets use.
			tiffPresetSetting.ImageDataFormat = LantavoImageDataOutputFormat.Tiff;
			tiffPresetSetting.FileCompressionMono.Method = LantavoFileCompressionMethod.Group4;
			tiffPresetSetting.FileCompressionGray.Method = LantavoFileCompressionMethod.Jpeg;
			tiffPresetSetting.FileCompressionColor.Method = LantavoFileCompressionMethod.Jpeg;
			tiffPresetSetting.FileCompressionGray.Value = 80;
			tiffPresetSetting.FileCompressionColor.Value = 80;
            tiffPresetSetting.FileCompressionMono.ConfirmOnSubmission = false;
            tiffPresetSetting.FileCompressionGray.ConfirmOnSubmission = false;
            tiffPresetSetting.FileCompressionColor.ConfirmOnSubmission = false;
            tiffPresetSetting.Title.ConfirmOnSubmission = true;
            tiffPresetSetting.Author.ConfirmOnSubmission = true;
            tiffPresetSetting.Subject.ConfirmOnSubmission = true;
            tiffPresetSetting.Comment.ConfirmOnSubmission = true;
            tiffPresetSetting.Copyright.ConfirmOnSubmission = true;
            tiffPresetSetting.Title.Value = String.Empty;
            tiffPresetSetting.Author.Value = String.Empty;
            tiffPresetSetting.Subject.Value = String.Empty;
            tiffPresetSetting.Comment.Value = String.Empty;
            tiffPresetSetting.Copyright.Value = String.Empty;

            var tiffListEntry = new LantavoFileFormatOutputPreset(tiffPresetSetting)
            {
                Id = TIFF_PRESET_ID,
                IsActive = true,
                TagType = LantavoTagType.System,
                IconKey = LantavoOutputFileTypeIconKey.File_Tiff
            };
		    var tiffPreset = tiffListEntry.SetLocalizedDisplayName("FileFormatPreset_TIFF_Name", "TIFF");

            SystemUserList.AddListEntry(tiffPreset);

			// End of: Create TIFF format output file

			var tiffRlePresetSetting = new LantavoFileFormatOutputSetting();

			// TIFF RLE preset: same Tiff image format as the preset above, but mono is
			// uncompressed and gray and color use RLE; no Value is set for gray or color, so they
			// keep whatever a new LantavoFileFormatOutputSetting starts with.
			tiffRlePresetSetting.ImageDataFormat = LantavoImageDataOutputFormat.Tiff;
			tiffRlePresetSetting.FileCompressionMono.Method = LantavoFileCompressionMethod.None;
			tiffRlePresetSetting.FileCompressionGray.Method = LantavoFileCompressionMethod.Rle;
			tiffRlePresetSetting.FileCompressionColor.Method = LantavoFileCompressionMethod.Rle;
            tiffRlePresetSetting.FileCompressionMono.ConfirmOnSubmission = false;
            tiffRlePresetSetting.FileCompressionGray.ConfirmOnSubmission = false;
            tiffRlePresetSetting.FileCompressionColor.ConfirmOnSubmission = false;
            // The same five document fields as the TIFF preset ask for confirmation and start
            // empty.
            tiffRlePresetSetting.Title.ConfirmOnSubmission = true;
            tiffRlePresetSetting.Author.ConfirmOnSubmission = true;
            tiffRlePresetSetting.Subject.ConfirmOnSubmission = true;
            tiffRlePresetSetting.Comment.ConfirmOnSubmission = true;
            tiffRlePresetSetting.Copyright.ConfirmOnSubmission = true;
            tiffRlePresetSetting.Title.Value = String.Empty;
            tiffRlePresetSetting.Author.Value = String.Empty;
            tiffRlePresetSetting.Subject.Value = String.Empty;
            tiffRlePresetSetting.Comment.Value = String.Empty;
            tiffRlePresetSetting.Copyright.Value = String.Empty;

            // Shares the File_Tiff icon with the TIFF preset; id 3 and the name "TIFF RLE" keep
            // the two apart.
            var tiffRleListEntry = new LantavoFileFormatOutputPreset(tiffRlePresetSetting)
            {
                Id = TIFF_RLE_PRESET_ID,
                IsActive = true,
                TagType = LantavoTagType.System,
                IconKey = LantavoOutputFileTypeIconKey.File_Tiff
            };
		    var tiffRlePreset = tiffRleListEntry.SetLocalizedDisplayName("FileFormatPreset_TIFFRLE_Name", "TIFF RLE");

            SystemUserList.AddListEntry(tiffRlePreset);

			// End of: Create TIFF format output file

			// Create PDF format output file

			var pdfPresetSetting = new LantavoFileFormatOutputSetting();

			// PDF preset: Pdf15 output with Group4 for mono and JPEG at 80 for gray and color.
			pdfPresetSetting.ImageDataFormat = LantavoImageDataOutputFormat.Pdf15;
			pdfPresetSetting.FileCompressionMono.Method = LantavoFileCompressionMethod.Group4;
			pdfPresetSetting.FileCompressionGray.Method = LantavoFileCompressionMethod.Jpeg;
			pdfPresetSetting.FileCompressionColor.Method = LantavoFileCompressionMethod.Jpeg;
			pdfPresetSetting.FileCompressionGray.Value = 80;
			pdfPresetSetting.FileCompressionColor.Value = 80;
            pdfPresetSetting.FileCompressionMono.ConfirmOnSubmission = false;
            pdfPresetSetting.FileCompressionGray.ConfirmOnSubmission = false;
            pdfPresetSetting.FileCompressionColor.ConfirmOnSubmission = false;
            pdfPresetSetting.Title.ConfirmOnSubmission = true;
            pdfPresetSetting.Author.ConfirmOnSubmission = true;
            pdfPresetSetting.Subject.ConfirmOnSubmission = true;
            pdfPresetSetting.Keywords.ConfirmOnSubmission = true;
            pdfPresetSetting.Title.Value = String.Empty;
            pdfPresetSetting.Author.Value = String.Empty;
            pdfPresetSetting.Subject.Value = String.Empty;
            pdfPresetSetting.Keywords.Value = String.Empty;

			// Of all seven presets, only this one marks the user and owner passwords and the four
			// permission flags for confirmation.
			pdfPresetSetting.UserPassword.ConfirmOnSubmission = true;
			pdfPresetSetting.OwnerPassword.ConfirmOnSubmission = true;
			pdfPresetSetting.AllowAnnotationsSignatures.ConfirmOnSubmission = true;
			pdfPresetSetting.AllowGraphicExtraction.ConfirmOnSubmission = true;
			pdfPresetSetting.AllowModification.ConfirmOnSubmission = true;
			pdfPresetSetting.AllowPrinting.ConfirmOnSubmission = true;

            var pdfListEntry = new LantavoFileFormatOutputPreset(pdfPresetSetting)
            {
                Id = PDF_PRESET_ID,
                IsActive = true,
                TagType = LantavoTagType.System,
                IconKey = LantavoOutputFileTypeIconKey.File_Pdf
            };
		    var pdfPreset = pdfListEntry.SetLocalizedDisplayName("FileFormatPreset_PDF_Name", "PDF");

            SystemUserList.AddListEntry(pdfPreset);

			// End of: Create PDF format output file

            var pdfaPresetSetting = new LantavoFileFormatOutputSetting();

            // PDF/A preset: Pdf15Pdfa output with the same compression and the same four document
            // fields as the PDF preset, but no password or permission settings are touched.
            pdfaPresetSetting.ImageDataFormat = LantavoImageDataOutputFormat.Pdf15Pdfa;
            pdfaPresetSetting.FileCompressionMono.Method = LantavoFileCompressionMethod.Group4;
            pdfaPresetSetting.FileCompressionGray.Method = LantavoFileCompressionMethod.Jpeg;
            pdfaPresetSetting.FileCompressionColor.Method = LantavoFileCompressionMethod.Jpeg;
            pdfaPresetSetting.FileCompressionGray.Value = 80;
            pdfaPresetSetting.FileCompressionColor.Value = 80;
            pdfaPresetSetting.FileCompressionMono.ConfirmOnSubmission = false;
            pdfaPresetSetting.FileCompressionGray.ConfirmOnSubmission = false;
            pdfaPresetSetting.FileCompressionColor.ConfirmOnSubmission = false;
            pdfaPresetSetting.Title.ConfirmOnSubmission = true;
            pdfaPresetSetting.Author.ConfirmOnSubmission = true;
            pdfaPresetSetting.Subject.ConfirmOnSubmission = true;
            pdfaPresetSetting.Keywords.ConfirmOnSubmission = true;
            pdfaPresetSetting.Title.Value = String.Empty;
            pdfaPresetSetting.Author.Value = String.Empty;
            pdfaPresetSetting.Subject.Value = String.Empty;
            pdfaPresetSetting.Keywords.Value = String.Empty;

            // Gets its own File_PdfA icon rather than the plain PDF one.
            var pdfaListEntry = new LantavoFileFormatOutputPreset(pdfaPresetSetting)
            {
                Id = PDFA_PRESET_ID,
                IsActive = true,
                TagType = LantavoTagType.System,
                IconKey = LantavoOutputFileTypeIconKey.File_PdfA
            };
		    var pdfaPreset = pdfaListEntry.SetLocalizedDisplayName("FileFormatPreset_PDFA_Name", "PDF-A");

            SystemUserList.AddListEntry(pdfaPreset);

			// End of: Create PDF/A format output file			

			// Create DWF format output file

			var dwfPresetSetting = new LantavoFileFormatOutputSetting();

			// DWF preset: Group4 for mono, Zlib for gray and color with the value 3 instead of the
			// 80 used with JPEG.
			dwfPresetSetting.ImageDataFormat = LantavoImageDataOutputFormat.Dwf;
			dwfPresetSetting.FileCompressionMono.Method = LantavoFileCompressionMethod.Group4;
			dwfPresetSetting.FileCompressionGray.Method = LantavoFileCompressionMethod.Zlib;
			dwfPresetSetting.FileCompressionColor.Method = LantavoFileCompressionMethod.Zlib;
			dwfPresetSetting.FileCompressionGray.Value = 3;
			dwfPresetSetting.FileCompressionColor.Value = 3;
            dwfPresetSetting.FileCompressionMono.ConfirmOnSubmission = false;
            dwfPresetSetting.FileCompressionGray.ConfirmOnSubmission = false;
            dwfPresetSetting.FileCompressionColor.ConfirmOnSubmission = false;
            // Only Title and Author ask for confirmation and are cleared; the other document
            // fields stay as a new setting object has them.
            dwfPresetSetting.Title.ConfirmOnSubmission = true;
            dwfPresetSetting.Author.ConfirmOnSubmission = true;
            dwfPresetSetting.Title.Value = String.Empty;
            dwfPresetSetting.Author.Value = String.Empty;

            var dwfListEntry = new LantavoFileFormatOutputPreset(dwfPresetSetting)
            {
                Id = DWF_PRESET_ID,
                IsActive = true,
                TagType = LantavoTagType.System,
                IconKey = LantavoOutputFileTypeIconKey.File_Dwf
            };
		    var dwfPreset = dwfListEntry.SetLocalizedDisplayName("FileFormatPreset_DWF_Name", "DWF");

            SystemUserList.AddListEntry(dwfPreset);

			// End of: Create DWF format output file

			// Create CAL-G4 format output file                        

			var calg4PresetSetting = new LantavoFileFormatOutputSetting();

			// CAL-G4 preset: only mono images are compressed, with Group4; gray and color are set
			// to None with no Value, and no document fields are configured.
			calg4PresetSetting.ImageDataFormat = LantavoImageDataOutputFormat.Calg4;
			calg4PresetSetting.FileCompressionMono.Method = LantavoFileCompressionMethod.Group4;
			calg4PresetSetting.FileCompressionGray.Method = LantavoFileCompressionMethod.None;
			calg4PresetSetting.FileCompressionColor.Method = LantavoFileCompressionMethod.None;
            calg4PresetSetting.FileCompressionMono.ConfirmOnSubmission = false;
            calg4PresetSetting.FileCompressionGray.ConfirmOnSubmission = false;
            calg4PresetSetting.FileCompressionColor.ConfirmOnSubmission = false;

            var calg4ListEntry = new LantavoFileFormatOutputPreset(calg4PresetSetting)
            {
                Id = CALG4_PRESET_ID,
                IsActive = true,
                TagType = LantavoTagType.System,
                IconKey = LantavoOutputFileTypeIconKey.File_Cal
            };
		    var calg4Preset = calg4ListEntry.SetLocalizedDisplayName("FileFormatPreset_CALG4_Name", "CAL-G4");

            // CAL-G4 is the last entry added, completing ids 1 to 7 in SystemUserList.
            SystemUserList.AddListEntry(calg4Preset);
		}
	}
}
