/*
 * Upgrades preset XML files in one directory to the current format version, which equals the
 * number of steps in XmlMigrationActions. MigratePresetFiles walks each row of base names and
 * tries each name under four prefixes: system_, user_, active_system_ and active_user_. For every
 * file found, LantavoPresetXmlInfo locates the header and list elements and works out the version,
 * the pending steps edit the loaded tree in place, and a fully migrated tree is saved under the
 * row's current name after backups are made. Rows with no current name only move the old file to a
 * backup. Results are combined into one bool, and most failures are traced rather than thrown.
 */
using De.DorraRo;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace De.Lantavo.Persistence
{
	public static class LantavoPresetXmlManagement
	{
		public const int PRESETS_FILE_VERSION = 3;

		public const string ACTIVATION_FILE_NAME_PREFIX = "active_";
		public const string SYSTEM_FILE_NAME_PREFIX = "system_";
		public const string USER_FILE_NAME_PREFIX = "user_";

		public const bool SYSTEM_FILE_ENABLED = false;
		public const bool USER_FILE_ENABLED = true;

		/// <summary>
		/// Highest numeric suffix tried for backups: after name.bak come name.bak1 through
		/// name.bak9999, so 10000 candidates in all.
		/// </summary>
		private const int MaxFileBackupNumber = 9999;

		#region Base names of the affected XML files

		/// <summary>
		/// The first entry of each row is the current base name, and any later entries are earlier
		/// names migrated into it. The first entry is itself also processed as an old name, so a
		/// file that already has the current name is checked and upgraded in place. Base names
		/// without a row, such as the accounting tier and technical label files, are not touched.
		/// </summary>
		private static readonly string[][] XmlMigrationFileBaseNames = new string[][]
		{
			new string[] { COLORPROFILES_FILE_BASE_NAME },
			new string[] { EMAIL_PRINT_PRESETS_FILE_BASE_NAME, "emailPrint_presets.xml" }, // renamed
			new string[] { FILE_FORMAT_OUTPUT_PRESETS_FILE_BASE_NAME },
			new string[] {     null,         "filetypes.xml" }, // obsolete; the file is moved to a backup
			new string[] { FOLDING_PRESETS_FILE_BASE_NAME },
			new string[] { FONT_RESOURCES_FILE_BASE_NAME },
			new string[] { HOTFOLDER_PRESETS_FILE_BASE_NAME },
			new string[] { HPGL_PRESETS_FILE_BASE_NAME },
			new string[] { IMAGE_RESOURCES_FILE_BASE_NAME },
			new string[] { MAILBOXES_FILE_BASE_NAME },
			new string[] { MEDIA_TAGS_FILE_BASE_NAME },
			new string[] { NOTIFICATIONS_FILE_BASE_NAME },
			new string[] { PAGE_SIZE_GROUPS_FILE_BASE_NAME },
			new string[] { PAGE_SIZE_MAIN_GROUPS_FILE_BASE_NAME },
			new string[] { PAGE_SIZES_FILE_BASE_NAME },
			new string[] { PRINT_QUALITY_PRESETS_FILE_BASE_NAME },
			new string[] { PRINTMODE_TAGS_FILE_BASE_NAME },
			new string[] { PS_PRESETS_FILE_BASE_NAME },
			new string[] { SCALING_PLACEMENT_PRESETS_FILE_BASE_NAME, "scaling_presets.xml" }, // renamed
			new string[] { SCAN_QUALITY_PRESETS_FILE_BASE_NAME },
			new string[] { STAMP_PRESETS_FILE_BASE_NAME },
		};

		public const string COLORPROFILES_FILE_BASE_NAME = "colorprofiles.xml";
		public const string EMAIL_PRINT_PRESETS_FILE_BASE_NAME = "email_print_presets.xml";
		public const string FILE_FORMAT_OUTPUT_PRESETS_FILE_BASE_NAME = "file_format_output_presets.xml";
		public const string FOLDING_PRESETS_FILE_BASE_NAME = "folding_presets.xml";
		public const string FONT_RESOURCES_FILE_BASE_NAME = "font_resources.xml";
		public const string HOTFOLDER_PRESETS_FILE_BASE_NAME = "hotfolder_presets.xml";
		public const string HPGL_PRESETS_FILE_BASE_NAME = "hpgl_presets.xml";
		public const string IMAGE_RESOURCES_FILE_BASE_NAME = "image_resources.xml";
		public const string MAILBOXES_FILE_BASE_NAME = "mailboxes.xml";
		public const string MEDIA_TAGS_FILE_BASE_NAME = "media_tags.xml";
		public const string NOTIFICATIONS_FILE_BASE_NAME = "notifications.xml";
		public const string PAGE_SIZE_GROUPS_FILE_BASE_NAME = "page_size_groups.xml";
		public const string PAGE_SIZE_MAIN_GROUPS_FILE_BASE_NAME = "page_size_main_groups.xml";
		public const string PAGE_SIZES_FILE_BASE_NAME = "page_sizes.xml";
		public const string PRINT_QUALITY_PRESETS_FILE_BASE_NAME = "print_quality_presets.xml";
		public const string PRINTMODE_TAGS_FILE_BASE_NAME = "printmode_tags.xml";
		public const string PS_PRESETS_FILE_BASE_NAME = "ps_presets.xml";
		public const string SCALING_PLACEMENT_PRESETS_FILE_BASE_NAME = "scaling_placement_presets.xml";
		public const string SCAN_QUALITY_PRESETS_FILE_BASE_NAME = "scan_quality_presets.xml";
		public const string STAMP_PRESETS_FILE_BASE_NAME = "stamp_presets.xml";
		public const string ACCOUNTING_TIER_PRESETS_FILE_BASE_NAME = "accounting_tiers.xml";
		public const string TECHNICAL_LABEL_PRESETS_FILE_BASE_NAME = "technical_label_presets.xml";

		#endregion Base names of the affected XML files

		#region Migration actions

		/// <summary>
		/// Index n holds the step that takes a file from version n to n+1. Appending a step
		/// therefore raises the target version for every file.
		/// </summary>
		private static readonly Action<LantavoPresetXmlInfo>[] XmlMigrationActions = new Action<LantavoPresetXmlInfo>[]
		{
			Migration001,
			Migration002,
			Migration003,
		};

		#endregion Migration actions

		/// <summary>
		/// VersionNumber is null when the list, the reader module name, the XML file name or an
		/// integer version is missing. The caller reports such a file as defective and does not
		/// migrate it.
		/// </summary>
		private class LantavoPresetXmlInfo
		{
			public XElement ElementRoot { get; }
			public XElement ElementPresetList { get; }
			public XElement ElementXmlHeader { get; }
			public XElement ElementReaderModuleName { get; }
			public XElement ElementXmlFileName { get; }
			public XElement ElementXmlFileVersion { get; }
			public int? VersionNumber { get; }
			public string FileNamePrefix { get; }
			public string FileBaseName { get; }
			public string FileName { get; }
			public bool IsActivationFile { get; }

			public LantavoPresetXmlInfo(XElement elementRoot, string fileNamePrefix, string fileBaseName)
			{
				ElementRoot = elementRoot;
				// Elements are matched by local name only, so they are found whether or not the
				// file uses a namespace.
				ElementPresetList = elementRoot.GetPathDescendant("List");
				ElementXmlHeader = elementRoot.GetPathDescendant("XmlHeader");
				// GetPathDescendant accepts a null start element, so a missing header yields null
				// values here instead of throwing.
				ElementReaderModuleName = ElementXmlHeader.GetPathDescendant("ReaderModule", "Name");
				ElementXmlFileName = ElementXmlHeader.GetPathDescendant("XmlFile", "Name");
				ElementXmlFileVersion = ElementXmlHeader.GetPathDescendant("XmlFile", "Version");
				if (ElementPresetList == null || ElementReaderModuleName?.Value == null || ElementXmlFileName?.Value == null || !Int32.TryParse(ElementXmlFileVersion?.Value, out int versionNumber))
				{
					VersionNumber = null;
				}
				else
				{
					// Files whose reader module starts with SelbeVik and say version 1
					// are treated as version 0, so that Migration001 runs on them. The corrected
					// value is written into the tree.
					if (versionNumber == 1 && ElementReaderModuleName.Value.StartsWith("SelbeVik", StringComparison.Ordinal))
					{
						versionNumber = 0; // version was erroneously set to '1'
						ElementXmlFileVersion.SetValue(versionNumber);
					}
					VersionNumber = versionNumber;
				}
				FileNamePrefix = fileNamePrefix;
				FileBaseName = fileBaseName;
				// The file name is built from the new base name. For example, user_ with
				// scaling_placement_presets.xml gives user_scaling_placement_presets.xml, even
				// when the file was loaded from user_scaling_presets.xml.
				FileName = fileBaseName == null ? null : fileNamePrefix + fileBaseName;
				// Both active_system_ and active_user_ start with active_, so both count as
				// activation files.
				IsActivationFile = fileNamePrefix?.StartsWith(ACTIVATION_FILE_NAME_PREFIX, StringComparison.Ordinal) ?? false;
				// The header's file name is rewritten in the tree before any step runs, but it
				// only reaches disk if the file is later saved.
				ElementXmlFileName?.SetValue(FileName);
			}
		}

		#region Performing the XML migration

		public static bool MigratePresetFiles(string presetsDirectory)
		{
			bool ok = true;
			// ok is combined with &=, so every file is attempted even after an earlier failure.
			// The method returns false if any attempt failed.
			foreach (string[] oldNewXmlFileBaseNames in XmlMigrationFileBaseNames)
			{
				string newFileBaseName = oldNewXmlFileBaseNames.FirstOrDefault();
				foreach (string oldFileBaseName in oldNewXmlFileBaseNames)
				{
					ok &= MigratePresetFilesIfNecessary(presetsDirectory, oldFileBaseName, newFileBaseName);
				}
			}
			return ok;
		}

		private static bool MigratePresetFilesIfNecessary(string directoryPath, string oldFileBaseName, string newFileBaseName)
		{
			bool ok = true;
			// The non-short-circuit & makes all four prefix combinations run, whatever the earlier
			// results.
			return ok
				& MigratePresetFileIfNecessary(directoryPath, SYSTEM_FILE_NAME_PREFIX, oldFileBaseName, newFileBaseName)
				& MigratePresetFileIfNecessary(directoryPath, USER_FILE_NAME_PREFIX, oldFileBaseName, newFileBaseName)
				& MigratePresetFileIfNecessary(directoryPath, ACTIVATION_FILE_NAME_PREFIX + SYSTEM_FILE_NAME_PREFIX, oldFileBaseName, newFileBaseName)
				& MigratePresetFileIfNecessary(directoryPath, ACTIVATION_FILE_NAME_PREFIX + USER_FILE_NAME_PREFIX, oldFileBaseName, newFileBaseName);
		}

		/// <summary>
		/// Returns true when nothing was needed (null old name, absent file, already current) or
		/// when the backup or migration succeeded. Returns false for an unreadable directory, a
		/// load failure, a defective header, an out-of-range version, a failing step or a failed
		/// save.
		/// </summary>
		private static bool MigratePresetFileIfNecessary(string directoryPath, string prefixForFileName, string oldFileBaseName, string newFileBaseName)
		{
			bool ok = false;
			if (oldFileBaseName == null) // no migration necessary
			{
				ok = true;
			}
			else
			{
				// For example, active_user_ and emailPrint_presets.xml give
				// active_user_emailPrint_presets.xml.
				string fileName = (prefixForFileName + oldFileBaseName);
				if (TryFindFilePath(directoryPath, fileName, out string fileFullPath))
				{
					if (newFileBaseName == null) // the file is no longer necessary at all ->
					{
						if (TryMoveFileToBackup(fileFullPath, out string backupFilePath))
						{
							LantavoTracer.TraceInfo("File '{0}' was deleted.", fileFullPath);
							ok = true;
						}
					}
					else // check if the file has to be migrated to a new version ->
					{
						if (TryLoad(fileFullPath, out XElement elementRoot))
						{
							var xmlInfo = new LantavoPresetXmlInfo(elementRoot, prefixForFileName, newFileBaseName);
							if (!xmlInfo.VersionNumber.HasValue)
							{
								LantavoTracer.TraceError("File '{0}' has a problem with missing or defective XML elements.", fileFullPath);
							}
							else
							{
								int versionNumber = xmlInfo.VersionNumber.Value;
								// Int32.TryParse accepts a leading minus sign, so negative
								// versions reach this check and are rejected.
								if (versionNumber < 0)
								{
									LantavoTracer.TraceError("File '{0}' has negative version number {1}.", fileFullPath, versionNumber);
								}
								else if (versionNumber == XmlMigrationActions.Length)
								{
									LantavoTracer.TraceInfo("File '{0}' has version number {1}.", fileFullPath, versionNumber);
									ok = true;
								}
								else if (versionNumber > XmlMigrationActions.Length)
								{
									LantavoTracer.TraceError("File '{0}' has version number {1} but cannot be greater than {2}.", fileFullPath, versionNumber, XmlMigrationActions.Length);
								}
								else // migration is necessary ->
								{
									LantavoTracer.TraceInfo("Migrating file '{0}' from version number {1} to {2}.", fileFullPath, versionNumber, XmlMigrationActions.Length);
									// Runs the steps from the file's version upward; for example,
									// version 1 runs Migration002 and then Migration003. The
									// version element is updated after each step, so the tree
									// always records the last completed step.
									while (versionNumber < XmlMigrationActions.Length)
									{
										Action<LantavoPresetXmlInfo> xmlMigrationAction = XmlMigrationActions[versionNumber];
										try
										{
											xmlMigrationAction(xmlInfo);
										}
										catch (Exception exc)
										{
											LantavoTracer.TraceException(exc, "while executing migration action on file '{0}': {1}", fileFullPath, xmlMigrationAction.Method.Name);
											// Leaving the loop early keeps versionNumber below the
											// target, so nothing is saved and the file on disk
											// keeps its old content.
											break;
										}
										versionNumber++;
										xmlInfo.ElementXmlFileVersion.SetValue(versionNumber);
									}
									// Only a fully migrated tree is saved. A file already at the
									// current version is never saved, even if it still has an old
									// name, so renaming happens only together with a version
									// change.
									if (versionNumber == XmlMigrationActions.Length) // file version has changed
									{
										string newPrefixedFileBaseName = prefixForFileName + newFileBaseName;
										if (TrySave(elementRoot, fileFullPath, newPrefixedFileBaseName, out string newFullPath))
										{
											if (newFullPath != fileFullPath)
											{
												LantavoTracer.TraceInfo("File '{0}' was renamed into '{1}'.", fileFullPath, newFullPath);
											}
											LantavoTracer.TraceInfo("File '{0}' has version number {1}.", newFullPath, versionNumber);
											ok = true;
										}
									}
								}
							}
						}
					}
				}
				else // the file cannot be read or does not exist
				{
					ok = fileFullPath != null; // no error if the file does not exist ('fileFullPath' is 'null' only if the directory cannot be read)
				}
			}
			return ok;
		}

		#endregion Performing the XML migration

		#region XML migration actions

		/// <summary>
		/// Step from version 0 to 1. It moves the root, list and header elements into the
		/// data-contract namespace and removes the explicit xmlns attribute. Their descendants keep
		/// their names unless changed below.
		/// </summary>
		private static void Migration001(LantavoPresetXmlInfo xmlInfo)
		{
			var xmlns = "http://schemas.datacontract.org/2004/07/De.DorraRo";
			xmlInfo.ElementRoot.SetAttributeValue(XName.Get("xmlns"), null);
			ChangeName(xmlns, null, xmlInfo.ElementRoot, xmlInfo.ElementPresetList, xmlInfo.ElementXmlHeader);
			xmlInfo.ElementReaderModuleName.SetValue("DorraRo, Version=0.8.0.2, Culture=neutral, PublicKeyToken=c2c988b2730ecbf8");
			if (xmlInfo.IsActivationFile)
			{
				ChangeName(xmlns, "LantavoHelperListXml", xmlInfo.ElementRoot);
				foreach (var child in xmlInfo.ElementPresetList.Elements())
				{
					ChangeName(xmlns, "LantavoHelperIdActive", child);
					foreach (var grandChild in child.Elements())
					{
						// Every grandchild moves into the namespace, and only Active gets a new
						// local name.
						ChangeName(xmlns, (grandChild.Name.LocalName == "Active") ? "IsActive" : grandChild.Name.LocalName, grandChild);
					}
				}
			}
			else
			{
				// Removes the ChangeTracker subtrees. Before removal, the content of any element
				// inside them that is referenced from outside is carried over to the referencing
				// element.
				xmlInfo.ElementRoot.RemoveDescendants("ChangeTracker", "http://schemas.microsoft.com/2003/10/Serialization/");
				switch (xmlInfo.FileBaseName)
				{
					case MAILBOXES_FILE_BASE_NAME:
						// Removes only the first attribute of the list element whose value starts
						// with http.
						xmlInfo.ElementPresetList
							.Attributes()
							.FirstOrDefault(a => a.Value.StartsWith("http", StringComparison.Ordinal))
							?.Remove();
						break;
					case PRINT_QUALITY_PRESETS_FILE_BASE_NAME:
						foreach (var element in xmlInfo.ElementRoot.GetDescendants("IccSetting"))
						{
							// The defaults are inserted after the named sibling, or appended to
							// IccSetting when that sibling is absent.
							element.AddChildren("CmykUseEmbeddedProfile", false,
								new XElement("DisableColorManagementForDeviceCmyk", false),
								new XElement("EnableOverprint", false));
							element.AddChildren("RgbUseEmbeddedProfile", false,
								new XElement("UseFastColor", false),
								new XElement("UseX3Profile", false));
						}
						break;
					case STAMP_PRESETS_FILE_BASE_NAME:
						foreach (var element in xmlInfo.ElementRoot.GetDescendants("Setting"))
						{
							// Centered text gets a spacing of zero.
							if (element.GetPathDescendant("TextImagePlacement")?.Value == "TextIsCenter")
							{
								element.GetPathDescendant("TextImageSpacing")?.SetValue(0);
							}
						}
						break;
				}
			}
		}

		private static void Migration002(LantavoPresetXmlInfo xmlInfo)
		{
			if (!xmlInfo.IsActivationFile)
			{
				switch (xmlInfo.FileBaseName)
				{
					case MAILBOXES_FILE_BASE_NAME:
						foreach (var element in xmlInfo.ElementRoot.GetDescendants("MidaNorInfo"))
						{
							// Appends UseUserEmailAsRecipient after UseSsl, or at the end when
							// UseSsl is absent.
							element.AddChildren("UseSsl", false,
								new XElement("UseUserEmailAsRecipient", false));
						}
						break;
					case STAMP_PRESETS_FILE_BASE_NAME:
						foreach (var element in xmlInfo.ElementRoot.GetDescendants("Setting"))
						{
							var textImageSpacingDescendant = element.GetPathDescendant("TextImageSpacing");
							if (textImageSpacingDescendant != null)
							{
								// The single old spacing moves to the axis that matches the
								// placement. With TextIsTop and spacing 5, horizontal becomes 0
								// and vertical 5. With any other placement, or none, horizontal
								// keeps 5 and vertical becomes 0.
								string horizontalSpacing = textImageSpacingDescendant.Value;
								var textImagePlacementDescendant = element.GetPathDescendant("TextImagePlacement");
								var textImagePlacement = textImagePlacementDescendant?.Value;
								bool isVertical = textImagePlacement == "TextIsTop"
									|| textImagePlacement == "TextIsBottom"
									|| textImagePlacement == "TextIsCenter";
								// Horizontal goes before TextImagePlacement and vertical after it.
								// Without a placement element, both are appended in that order.
								element.AddChildren("TextImagePlacement", true,
									new XElement("TextImageHorizontalSpacing", isVertical ? "0" : horizontalSpacing));
								element.AddChildren("TextImagePlacement", false,
									new XElement("TextImageVerticalSpacing", isVertical ? horizontalSpacing : "0"));
								textImageSpacingDescendant.Remove();
							}
						}
						break;
				}
			}
		}

		private static void Migration003(LantavoPresetXmlInfo xmlInfo)
		{
			if (!xmlInfo.IsActivationFile)
			{
				foreach (var userId in xmlInfo.ElementRoot.GetDescendants("UserId"))
				{
					// A null namespace keeps each element's existing namespace, so only the local
					// name changes.
					ChangeName(null, "UserSid", userId);
				}
			}
		}
		
		#endregion XML migration actions

		#region Moving XML files

		/// <summary>
		/// Picks the first free name among name.bak and name.bak1 to name.bak9999. A directory read
		/// failure counts as not free, so with an unreadable directory every candidate is rejected
		/// and false is returned.
		/// </summary>
		private static bool TryMoveFileToBackup(string originalFilePath, out string backupFilePath)
		{
			bool ok;
			string directoryPath = Path.GetDirectoryName(originalFilePath);
			string fileName = Path.GetFileName(originalFilePath);
			int backupNumber = 0;
			bool fileExistsOrInaccessible = FileExistsOrInaccessible(directoryPath, fileName + ".bak", out backupFilePath);
			while (fileExistsOrInaccessible && backupNumber < MaxFileBackupNumber)
			{
				backupNumber++;
				fileExistsOrInaccessible = FileExistsOrInaccessible(directoryPath, fileName + ".bak" + backupNumber, out backupFilePath);
			}
			if (fileExistsOrInaccessible)
			{
				// The attempt count is MaxFileBackupNumber + 1 because the unsuffixed .bak is
				// tried as well.
				LantavoTracer.TraceError("No backup file path for {0} (after {1} attempts).", originalFilePath, MaxFileBackupNumber + 1);
				ok = false;
			}
			else
			{
				try
				{
					File.Move(originalFilePath, backupFilePath);
					ok = true;
				}
				catch (Exception exc)
				{
					LantavoTracer.TraceExceptionMessageAndType(exc, "while moving {0} to {1}", originalFilePath, backupFilePath);
					ok = false;
				}
			}
			return ok;
		}

		/// <summary>
		/// There are three outcomes. It returns true with the path found on disk, false with the
		/// combined path when no file matches, or false with null when listing the directory
		/// throws. Callers use the null to tell an unreadable directory from an absent file.
		/// </summary>
		private static bool TryFindFilePath(string directoryPath, string fileName, out string filePath)
		{
			bool ok;
			try
			{
				// The file name is used as a search pattern. If more than one file matches,
				// SingleOrDefault throws, which ends in the catch and is reported like an
				// unreadable directory.
				var fileWithSuffix = Directory.GetFiles(directoryPath, fileName, SearchOption.TopDirectoryOnly).SingleOrDefault();
				if (fileWithSuffix != null)
				{
					filePath = fileWithSuffix;
					ok = true;
				}
				else
				{
					filePath = Path.Combine(directoryPath, fileName);
					ok = false;
				}
			}
			catch (Exception exc)
			{
				LantavoTracer.TraceExceptionMessageAndType(exc, "while getting file path: {0} / {1}", directoryPath, fileName);
				filePath = null;
				ok = false;
			}
			return ok;
		}

		private static bool FileExistsOrInaccessible(string directoryPath, string fileName, out string filePath)
		{
			return TryFindFilePath(directoryPath, fileName, out filePath)	// found,
				|| filePath == null;										// or inaccessible.
		}

		#endregion Moving XML files

		#region Loading / saving XML files

		private static bool TryLoad(string filePath, out XElement elementRoot)
		{
			return LantavoXmlManager.TryLoad(filePath, out elementRoot);
		}

		/// <summary>
		/// Works in this order: back up any file already at the target name, back up the original,
		/// then write the tree to the target path. With an unchanged name, the original is moved to
		/// a .bak and the new content is written at the same path. If a later stage fails, earlier
		/// backups remain.
		/// </summary>
		private static bool TrySave(XElement elementRoot, string oldFilePath, string newFileName, out string newFilePath)
		{
			bool ok;
			string directoryPath = Path.GetDirectoryName(oldFilePath);
			if (newFileName == Path.GetFileName(oldFilePath))
			{
				newFilePath = oldFilePath;
				ok = true;
			}
			else if (TryFindFilePath(directoryPath, newFileName, out newFilePath))
			{
				ok = TryMoveFileToBackup(newFilePath, out string backupFilePath);
			}
			else
			{
				// No file is at the target, so continue unless the directory could not be read.
				ok = newFilePath != null;
			}
			if (ok)
			{
				ok = TryMoveFileToBackup(oldFilePath, out string backupFilePath);
			}
			if (ok)
			{
				ok = LantavoXmlManager.TrySave(newFilePath, elementRoot);
			}
			return ok;
		}
		
		#endregion Loading / saving XML files

		#region XML utility methods

		private static void RemoveDescendants(this XElement element, string localName, string namespaceNameForSerialization)
		{
			if (element != null) // remove all object references from 'element' that are descendants having the specified 'localName'
			{
				// construct 'Id' and 'Ref' names
				var nameId = XName.Get("Id", namespaceNameForSerialization);
				var nameRef = XName.Get("Ref", namespaceNameForSerialization);

				// remember all descendants that have the local name 'localName'
				var descendants = element.GetDescendants(localName);
				// Loops because the nodes copied into a referencing element may contain more
				// matching elements; the query is repeated until none remain.
				while (descendants.Any())
				{
					// find out all descendants that are within the removal scope of the object references
					var descendantsToRemove = descendants.DescendantsAndSelf().Distinct().ToArray();

					// remember all descendants that will remain after the removal of object references
					var descendantsToRemain = element.DescendantsAndSelf().Except(descendantsToRemove).ToArray();

					// look for 'Ref' attributes which match the value of an 'Id' attribute that will be removed with the object references
					foreach (var twinnedAttributes in
						(from x in descendantsToRemove
						select new Tuple<XElement, XElement>(x, x.Attribute(nameId)?.Value == null ? null : descendantsToRemain.FirstOrDefault(y => y.Attribute(nameRef)?.Value == x.Attribute(nameId).Value)) into t
						where t.Item2 != null
						select t).ToArray())
					{
						// The referencing element gets the removed element's child nodes, drops
						// its Ref and takes over the Id, so any further Ref to that Id still finds
						// its content.
						twinnedAttributes.Item2.ReplaceNodes(twinnedAttributes.Item1.Nodes());
						twinnedAttributes.Item2.SetAttributeValue(nameRef, null);
						twinnedAttributes.Item2.SetAttributeValue(nameId, twinnedAttributes.Item1.Attribute(nameId).Value);
					}
					// Detaches each element of the array from its parent; the array keeps the
					// detached elements.
					descendants.Remove();
					descendants = element.GetDescendants(localName); // re-query, since the removed elements remain in the array
				}
			}
		}

		private static XElement[] GetDescendants(this XElement element, string localName)
		{
			// Returns null for a null element, otherwise a snapshot array, so callers can change
			// the tree while iterating over it.
			return element?.Descendants().Where(d => d.Name.LocalName == localName).ToArray();
		}

		/// <summary>
		/// Follows child elements by local name, one level per name, taking the first match at each
		/// level. For example, ("XmlFile", "Version") finds the first Version under the first
		/// XmlFile. A null start or any missing level gives null, and with no names the element
		/// itself is returned.
		/// </summary>
		private static XElement GetPathDescendant(this XElement element, params string[] localNames)
		{
			var descendant = element;
			for (int i = 0; i < localNames.Length; i++)
			{
				descendant = descendant?.Elements().FirstOrDefault(e => e.Name.LocalName == localNames[i]);
			}
			return descendant;
		}

		private static void AddChildren(this XElement parent, string localName, bool insertBefore, params XElement[] children)
		{
			if (parent != null)
			{
				// The new children take the parent's namespace before insertion. Nothing happens
				// when the parent is null.
				ChangeName(parent.Name.NamespaceName, null, children);
				var child = parent.Elements().FirstOrDefault(e => e.Name.LocalName == localName);
				if (child == null)
				{
					parent.Add(children);
				}
				else if (insertBefore)
				{
					child.AddBeforeSelf(children);
				}
				else
				{
					child.AddAfterSelf(children);
				}
			}
		}

		private static void ChangeName(string namespaceName, string localName, params XElement[] elements)
		{
			foreach (var element in elements)
			{
				if (element != null)
				{
					// A null localName or namespaceName keeps that part of the current name, and
					// null elements are skipped.
					element.Name = XName.Get(localName ?? element.Name.LocalName, namespaceName ?? element.Name.NamespaceName);
				}
			}
		}

		private static void OrderChildrenByLocalName(this XElement parent)
		{
			if (parent != null)
			{
				foreach (var element in parent.Elements().OrderBy(e => e.Name.LocalName).ToArray())
				{
					element.Remove();
					parent.Add(element);
				}
			}
		}

		#endregion XML utility methods
	}
}
