namespace De.DorraRo
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Configuration;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Net.NetworkInformation;
    using System.Net.Sockets;
    using System.Reflection;
    using System.Runtime.Serialization;
    using System.Security.Cryptography;
    using System.Xml;
    using De.DorraRo.Exceptions;
    using De.DorraRo.Model;

    /// <summary>
    /// Helpers that use the platform: settings, files and directories, serialization, secrets.
    /// </summary>
    public static class LantavoNewTools
    {
        #region Constants

        private const int _SECRET_ITERATIONS = 10000;
        private const int _SECRET_LENGTH = 64;

        #endregion

        #region Properties (static)

        /// <summary>
        /// The program that shreds files securely (empty: the file is overwritten with zeros before it is deleted).
        /// </summary>
        public static string SecureFileShreddingTool { get; set; } = string.Empty;

        /// <summary>
        /// The arguments of the shredding tool; "{0}" stands for the file path.
        /// </summary>
        public static string SecureFileShreddingToolArguments { get; set; } = "\"{0}\"";

        #endregion

        #region Settings

        /// <summary>
        /// Reads a setting of the application configuration; a missing or unreadable setting gives the default value.
        /// </summary>
        public static T ReadNonEnumValue<T>(this AppSettingsReader reader, string key, T defaultValue)
        {
            if (reader == null || ConfigurationManager.AppSettings[key] == null)
            {
                return defaultValue;
            }

            try
            {
                return (T)reader.GetValue(key, typeof(T));
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceWarning("Setting '{0}' could not be read: {1}", key, LantavoNewToolsPortable.MessageAndType(ex));
                return defaultValue;
            }
        }

        /// <summary>
        /// Reads an enum setting (names, combined with ',' for flags); a missing or unreadable setting gives the default value.
        /// </summary>
        public static T ReadEnumValue<T>(this AppSettingsReader reader, string key, T defaultValue) where T : struct
        {
            var text = ReadNonEnumValue(reader, key, (string)null);
            if (text == null)
            {
                return defaultValue;
            }

            T result;
            if (Enum.TryParse(text, true, out result))
            {
                return result;
            }

            LantavoTracer.TraceWarning("Setting '{0}' has no value of {1}: '{2}'.", key, typeof(T).Name, text);
            return defaultValue;
        }

        #endregion

        #region Formatting and output

        /// <summary>
        /// Formats an exception message with the invariant culture.
        /// </summary>
        public static string ExceptionFormat(string format, params object[] args)
        {
            return LantavoNewToolsPortable.ExceptionFormat(format, args);
        }

        /// <summary>
        /// Writes a line with a time stamp to the console (and traces it).
        /// </summary>
        public static void ConsoleWriteLine(string text)
        {
            Console.WriteLine("{0} {1}", LantavoTracer.Format(DateTime.Now), text);
            LantavoTracer.TraceInfo(text);
        }

        #endregion

        #region Directories and files

        /// <summary>
        /// Creates the directory if it does not exist.
        /// </summary>
        public static void CheckOrCreateDirectory(string path)
        {
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
        }

        /// <summary>
        /// Creates the directory, or deletes its files (and with deleteSubdirectories its subdirectories) if it exists.
        /// </summary>
        public static void CreateOrClearDirectory(string path, bool deleteSubdirectories)
        {
            var directory = new DirectoryInfo(path);
            if (!directory.Exists)
            {
                directory.Create();
                return;
            }

            foreach (var file in directory.GetFiles())
            {
                file.Delete();
            }

            if (deleteSubdirectories)
            {
                foreach (var subdirectory in directory.GetDirectories())
                {
                    subdirectory.Delete(true);
                }
            }
        }

        /// <summary>
        /// Returns the path itself if it is rooted, else the path combined with the base path.
        /// </summary>
        public static string GetRootedPath(string path, string basePath)
        {
            if (string.IsNullOrEmpty(path) || Path.IsPathRooted(path))
            {
                return path;
            }

            return Path.Combine(basePath ?? string.Empty, path);
        }

        /// <summary>
        /// <see cref="GetRootedPath(string, string)"/>; without a base path the special folder is the base.
        /// </summary>
        public static string GetRootedPath(string path, string basePath, Environment.SpecialFolder folder, Environment.SpecialFolderOption option)
        {
            return GetRootedPath(path, basePath ?? Environment.GetFolderPath(folder, option));
        }

        /// <summary>
        /// Combines a directory with a file name.
        /// </summary>
        public static string CombinePathWithFileName(string path, string fileName)
        {
            return Path.Combine(path, fileName);
        }

        /// <summary>
        /// The temporary directory of this program (created if needed).
        /// </summary>
        public static string GetTempPath()
        {
            var path = Path.Combine(Path.GetTempPath(), "Lantavo", Path.GetFileNameWithoutExtension(AppDomain.CurrentDomain.FriendlyName));
            CheckOrCreateDirectory(path);
            return path;
        }

        /// <summary>
        /// A new file name in the temporary directory of this program; with create the empty file is created.
        /// </summary>
        public static string GetTempFileName(string extension = "tmp", bool create = true)
        {
            var fileName = Path.Combine(GetTempPath(), Guid.NewGuid().ToString("N") + "." + (extension ?? "tmp").TrimStart('.'));
            if (create)
            {
                File.WriteAllBytes(fileName, new byte[0]);
            }

            return fileName;
        }

        /// <summary>
        /// The files of a directory with the extension (the case of the extension does not matter).
        /// </summary>
        public static IEnumerable<string> EnumerateFiles(string directory, string extension)
        {
            var suffix = "." + extension.TrimStart('.');
            return Directory.EnumerateFiles(directory).Where(file => file.EndsWith(suffix, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// The first directory below path (searched in depth) that has the name, or null.
        /// </summary>
        public static string GetFirstSubdirectory(string path, string name)
        {
            return Directory.EnumerateDirectories(path, "*", SearchOption.AllDirectories)
                .FirstOrDefault(directory => string.Equals(Path.GetFileName(directory), name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Copies a directory to the destination (with its subdirectories if recursive).
        /// </summary>
        public static void Copy(DirectoryInfo source, string destination, bool recursive, bool overwrite)
        {
            CheckOrCreateDirectory(destination);
            foreach (var file in source.GetFiles())
            {
                file.CopyTo(Path.Combine(destination, file.Name), overwrite);
            }

            if (recursive)
            {
                foreach (var subdirectory in source.GetDirectories())
                {
                    Copy(subdirectory, Path.Combine(destination, subdirectory.Name), true, overwrite);
                }
            }
        }

        /// <summary>
        /// Copies all files and subdirectories; a file that cannot be copied is traced and skipped.
        /// </summary>
        public static void SaveCopyAllFiles(DirectoryInfo source, string destination, bool overwrite)
        {
            CheckOrCreateDirectory(destination);
            foreach (var file in source.GetFiles())
            {
                var target = Path.Combine(destination, file.Name);
                try
                {
                    if (overwrite || !File.Exists(target))
                    {
                        file.CopyTo(target, overwrite);
                    }
                }
                catch (Exception ex)
                {
                    LantavoTracer.TraceExceptionMessageAndType(ex, "Copying '{0}' to '{1}' failed.", file.FullName, target);
                }
            }

            foreach (var subdirectory in source.GetDirectories())
            {
                SaveCopyAllFiles(subdirectory, Path.Combine(destination, subdirectory.Name), overwrite);
            }
        }

        /// <summary>
        /// Deletes a file; secure shreds it first (see <see cref="SecureOrNormalDeleteFile(string, bool)"/>).
        /// </summary>
        public static void SecureOrNormalDeleteFile(FileInfo file, bool secure)
        {
            SecureOrNormalDeleteFile(file.FullName, secure);
        }

        /// <summary>
        /// Deletes a file; secure shreds it first (with the shredding tool, or by overwriting it with zeros).
        /// A failure is thrown as <see cref="LantavoOperationFailedException"/>.
        /// </summary>
        public static void SecureOrNormalDeleteFile(string filePath, bool secure)
        {
            if (!File.Exists(filePath))
            {
                return;
            }

            try
            {
                DoSecureOrNormalDeleteFile(filePath, secure);
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                throw new LantavoOperationFailedException(LantavoNewToolsPortable.InvariantFormat("Deleting '{0}' failed.", filePath), ex);
            }
        }

        private static void DoSecureOrNormalDeleteFile(string filePath, bool secure)
        {
            if (secure)
            {
                if (!string.IsNullOrEmpty(SecureFileShreddingTool))
                {
                    using (var process = Process.Start(SecureFileShreddingTool, LantavoNewToolsPortable.InvariantFormat(SecureFileShreddingToolArguments, filePath)))
                    {
                        process?.WaitForExit();
                    }
                }
                else
                {
                    using (var stream = new FileStream(filePath, FileMode.Open, FileAccess.Write, FileShare.None))
                    {
                        var zeros = new byte[64 * 1024];
                        for (long written = 0; written < stream.Length; written += zeros.Length)
                        {
                            stream.Write(zeros, 0, (int)Math.Min(zeros.Length, stream.Length - written));
                        }

                        stream.Flush(true);
                    }
                }
            }

            if (File.Exists(filePath))
            {
                File.Delete(filePath);
            }
        }

        /// <summary>
        /// True if the file is on a removable drive.
        /// </summary>
        public static bool IsOnRemovableDevice(string filePath)
        {
            var root = Path.GetPathRoot(Path.GetFullPath(filePath));
            return !string.IsNullOrEmpty(root) && new DriveInfo(root).DriveType == DriveType.Removable;
        }

        /// <summary>
        /// Sets the current directory to the directory of the assembly (or its subdirectory).
        /// </summary>
        public static void SetCurrentDirectoryToAssemblyLocation(Assembly assembly, string subdirectory)
        {
            var directory = Path.GetDirectoryName(assembly.Location) ?? string.Empty;
            Environment.CurrentDirectory = string.IsNullOrEmpty(subdirectory) ? directory : Path.Combine(directory, subdirectory);
        }

        #endregion

        #region Serialization

        /// <summary>
        /// Writes the data contract object as XML to the file.
        /// </summary>
        public static void ToFile<T>(string filePath, T value, Type[] knownTypes = null)
        {
            var serializer = new DataContractSerializer(typeof(T), knownTypes ?? new Type[0]);
            using (var writer = XmlWriter.Create(filePath, new XmlWriterSettings { Indent = true }))
            {
                serializer.WriteObject(writer, value);
            }
        }

        /// <summary>
        /// Reads a data contract object from the XML file written by <see cref="ToFile{T}"/>.
        /// </summary>
        public static T FromFile<T>(string filePath, Type[] knownTypes = null)
        {
            var serializer = new DataContractSerializer(typeof(T), knownTypes ?? new Type[0]);
            using (var reader = XmlReader.Create(filePath))
            {
                return (T)serializer.ReadObject(reader);
            }
        }

        /// <summary>
        /// Returns a deep copy of a data contract object.
        /// </summary>
        public static T DeepClone<T>(T value)
        {
            if (value == null)
            {
                return default(T);
            }

            var serializer = new DataContractSerializer(typeof(T));
            using (var stream = new MemoryStream())
            {
                serializer.WriteObject(stream, value);
                stream.Position = 0;
                return (T)serializer.ReadObject(stream);
            }
        }

        #endregion

        #region Collections

        /// <summary>
        /// Replaces the content of the target collection by the items.
        /// </summary>
        public static void ClearAndAdd<T>(this ICollection<T> target, IEnumerable<T> items)
        {
            var list = items?.ToList() ?? new List<T>();
            target.Clear();
            foreach (var item in list)
            {
                target.Add(item);
            }
        }

        /// <summary>
        /// Takes over the items of the source collection (none when it is null).
        /// </summary>
        public static void UpdateFrom<T>(this Collection<T> target, IEnumerable<T> source)
        {
            target.ClearAndAdd(source);
        }

        #endregion

        #region Platform and network

        /// <summary>
        /// The platform this process runs on, by its bitness: the graphics engine runs in 64-bit processes of any system.
        /// </summary>
        public static LantavoPlatform GetPlatform()
        {
            return Environment.Is64BitProcess ? LantavoPlatform.Win64 : LantavoPlatform.Win32;
        }

        /// <summary>
        /// Whether this process runs on Windows.
        /// </summary>
        public static bool IsWindows()
        {
            return Environment.OSVersion.Platform == PlatformID.Win32NT;
        }

        private static readonly bool RunsUnderMono = Type.GetType("Mono.Runtime") != null;

        /// <summary>
        /// Whether this process runs under Mono.
        /// </summary>
        public static bool IsMono()
        {
            return RunsUnderMono;
        }

        /// <summary>
        /// The first IPv4 address of an operational network interface of the type, or null.
        /// </summary>
        public static IPAddress GetFirstLocalIPv4(NetworkInterfaceType interfaceType)
        {
            return NetworkInterface.GetAllNetworkInterfaces()
                .Where(ni => ni.NetworkInterfaceType == interfaceType && ni.OperationalStatus == OperationalStatus.Up)
                .SelectMany(ni => ni.GetIPProperties().UnicastAddresses)
                .Select(address => address.Address)
                .FirstOrDefault(address => address.AddressFamily == AddressFamily.InterNetwork);
        }

        #endregion

        #region Secrets

        /// <summary>
        /// Derives the secret of a password with the salt (PBKDF2).
        /// </summary>
        public static byte[] CreateSecret(byte[] salt, string password)
        {
            using (var derive = new Rfc2898DeriveBytes(password ?? string.Empty, salt, _SECRET_ITERATIONS))
            {
                return derive.GetBytes(_SECRET_LENGTH);
            }
        }

        /// <summary>
        /// True if the password with the salt gives the secret.
        /// </summary>
        public static bool CheckSecret(byte[] secret, byte[] salt, string password)
        {
            if (secret == null || salt == null)
            {
                return false;
            }

            return CreateSecret(salt, password).SequenceEqual(secret);
        }

        /// <summary>
        /// The session token of a secret for a session salt (HMAC-SHA512).
        /// </summary>
        public static byte[] CreateToken(byte[] sessionSalt, byte[] secret)
        {
            using (var hmac = new HMACSHA512(secret))
            {
                return hmac.ComputeHash(sessionSalt);
            }
        }

        /// <summary>
        /// True if the token was made from the secret with one of the two session salts.
        /// </summary>
        public static bool CheckToken(byte[] token, byte[] sessionSalt, byte[] sessionSalt2, byte[] secret)
        {
            if (token == null || secret == null)
            {
                return false;
            }

            return (sessionSalt != null && CreateToken(sessionSalt, secret).SequenceEqual(token))
                || (sessionSalt2 != null && CreateToken(sessionSalt2, secret).SequenceEqual(token));
        }

        #endregion

        #region Devices

        /// <summary>
        /// Sets whether a device function is available with the firmware version: always without a
        /// minimum version, else when the version is at least the minimum (compared number by number,
        /// e.g. "1.10" after "1.9"); never with an unknown version.
        /// </summary>
        public static void UpdateAvailableProperty(LantavoAvailableProperty availableProperty, string firmwareVersion)
        {
            if (availableProperty == null)
            {
                return;
            }

            if (string.IsNullOrWhiteSpace(availableProperty.MinimumFirmwareVersion))
            {
                availableProperty.Available = true;
                return;
            }

            var actual = ParseVersionNumbers(firmwareVersion);
            var minimum = ParseVersionNumbers(availableProperty.MinimumFirmwareVersion);
            int compared = 0;
            for (int i = 0; compared == 0 && i < Math.Max(actual.Count, minimum.Count); i++)
            {
                string a = i < actual.Count ? actual[i] : string.Empty, m = i < minimum.Count ? minimum[i] : string.Empty;
                compared = a.Length != m.Length ? a.Length.CompareTo(m.Length) : string.CompareOrdinal(a, m);
            }

            availableProperty.Available = actual.Count > 0 && compared >= 0;
        }

        /// <summary>
        /// The numbers of a version without leading zeros, e.g. "V1.02b3" gives "1", "2", "3".
        /// </summary>
        private static List<string> ParseVersionNumbers(string version)
        {
            return System.Text.RegularExpressions.Regex.Matches(version ?? string.Empty, "[0-9]+").Cast<System.Text.RegularExpressions.Match>()
                .Select(match => match.Value.TrimStart('0')).ToList();
        }

        #endregion
    }
}
