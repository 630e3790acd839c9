namespace De.DorraRo
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.IO.Compression;
    using System.Linq;
    using System.Xml.Serialization;

    /// <summary>
    /// Builds archives from the files a <see cref="LantavoFileList"/> names.
    /// </summary>
    public static class LantavoFileListHelper
    {
        /// <summary>
        /// Puts the files the list <paramref name="fileListXml"/> names below <paramref name="baseFolder"/> into the
        /// zip archive <paramref name="archivePath"/>; with <paramref name="includePath"/> their entries keep the path
        /// relative to the base folder, else only the file name. Entries that name nothing are skipped.
        /// </summary>
        public static void CreateArchiveFromFileListXml(string archivePath, string fileListXml, string baseFolder, bool includePath)
        {
            var fileList = LantavoXmlManager.XmlToEntity<LantavoFileList>(fileListXml, new XmlSerializer(typeof(LantavoFileList)));
            var basePath = Path.GetFullPath(baseFolder).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;

            using (var archive = new ZipArchive(new FileStream(archivePath, FileMode.Create), ZipArchiveMode.Create))
            {
                var added = new HashSet<string>(StringComparer.Ordinal);
                foreach (var file in fileList.Entries.SelectMany(x => GetFiles(basePath, x)))
                {
                    var entryName = includePath ? file.Substring(basePath.Length) : Path.GetFileName(file);
                    if (added.Add(entryName))
                    {
                        archive.CreateEntryFromFile(file, entryName.Replace(Path.DirectorySeparatorChar, '/'));
                    }
                }
            }
        }

        /// <summary>
        /// The files an entry names: the file, all files of the folder, or the files matching the pattern.
        /// </summary>
        private static IEnumerable<string> GetFiles(string basePath, string entry)
        {
            var path = Path.Combine(basePath, entry.Trim().Replace('\\', Path.DirectorySeparatorChar));
            if (File.Exists(path))
            {
                return new[] { path };
            }

            if (Directory.Exists(path))
            {
                return Directory.GetFiles(path, "*", SearchOption.AllDirectories);
            }

            var folder = Path.GetDirectoryName(path);
            return Directory.Exists(folder) ? Directory.GetFiles(folder, Path.GetFileName(path)) : Enumerable.Empty<string>();
        }
    }
}
