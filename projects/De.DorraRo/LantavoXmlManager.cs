/*
 * Provides static XML helpers: saving and loading XElement files, writing and reading
 * DataContract-serialized objects to and from files, converting XmlSerializer entities to and from
 * strings and streams, and reading a versioned header to decide whether a newer copy of a file
 * should replace an older one. Most file-based serializer methods log the listed exceptions
 * through LantavoTracer and rethrow them as SerializationException with the original as inner
 * exception, while TrySave, TryLoad and GetXmlHeader report failure by returning false or null
 * instead. StandardXmlWriterSettings is shared by TrySave and the default SerializeInto overload,
 * and the ExtraTypeSerializers cache is shared by every EntityToXml string call.
 * ReplaceXmlIfNecessary relies on XmlNeedsToBeUpdated, which reads both headers through
 * GetXmlHeader.
 */
namespace De.DorraRo
{
    using System;
    using System.Collections.Concurrent;
    using System.IO;
    using System.Runtime.Serialization;
    using System.Text;
    using System.Xml;
    using System.Xml.Linq;
    using System.Xml.Serialization;

    /// <summary>
    /// Static manager for xml operations
    /// </summary>
    public static class LantavoXmlManager
    {
        /// <summary>
        /// The standard xml writer settings
        /// </summary>
        private static readonly XmlWriterSettings StandardXmlWriterSettings = new XmlWriterSettings
        {
            OmitXmlDeclaration = true,
            Indent = true,
            IndentChars = "  ",
            NewLineOnAttributes = false,
            NewLineHandling = NewLineHandling.Entitize,
        };

        /// <summary>
        /// Serializers built with extra types, reused per type combination
        /// </summary>
        private static readonly ConcurrentDictionary<string, XmlSerializer> ExtraTypeSerializers = new ConcurrentDictionary<string, XmlSerializer>();

        /// <summary>
        /// Returns one cached XmlSerializer per combination of root type and extra types, because
        /// the framework caches generated serializer code only for the (Type) and (Type, string)
        /// constructors. The key joins assembly-qualified names with "|", so type Foo with extra
        /// types [Bar, null] gives "Foo…|Bar…|". An empty array gives just "Foo…", which differs
        /// from [null].
        /// </summary>
        private static XmlSerializer GetSerializer(Type type, Type[] extraTypes)
        {
            var key = type.AssemblyQualifiedName;
            if (extraTypes != null)
            {
                foreach (var extraType in extraTypes)
                {
                    key += "|" + (extraType == null ? string.Empty : extraType.AssemblyQualifiedName);
                }
            }

            // Under concurrent first calls GetOrAdd may run the factory more than once, but only
            // one serializer is stored and returned to every caller. The factory uses the captured
            // type and extraTypes, not the key.
            return ExtraTypeSerializers.GetOrAdd(key, k => new XmlSerializer(type, extraTypes));
        }

        /// <summary>
        /// Tries to save an XElement into a file.
        /// </summary>
        /// <param name="filePath">The target file.</param>
        /// <param name="element">The element to save.</param>
        /// <returns>True if successfull otherwise false.</returns>
        public static bool TrySave(string filePath, XElement element)
        {
            // A null element returns false before the file is opened, so an existing file at
            // filePath stays untouched.
            if (element == null)
            {
                return false;
            }

            try
            {
                // FileMode.Create truncates any existing file, so a failure during Save leaves a
                // partial or empty file behind while the method returns false.
                using (var fs = new FileStream(filePath, FileMode.Create))
                {
                    using (var xmlWriter = XmlWriter.Create(fs, StandardXmlWriterSettings))
                    {
                        element.Save(xmlWriter);
                        // The writer and then the stream are disposed after this return. A failure
                        // while flushing on dispose still lands in the catch and turns the result
                        // into false.
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                // Every exception type is swallowed here, including those from a null or malformed
                // path.
                LantavoTracer.TraceException(ex, "while saving file: {0}", filePath);
                return false;
            }
        }

        /// <summary>
        /// Tries to load an XElement from filePath.
        /// </summary>
        /// <param name="filePath">The target file.</param>
        /// <param name="element">The loaded element.</param>
        /// <returns>True if successfull otherwise false.</returns>
        public static bool TryLoad(string filePath, out XElement element)
        {
            try
            {
                element = XElement.Load(filePath);
                return true;
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex, "while loading file: {0}", filePath);
                // The out parameter must be assigned on every path, so failure hands back null
                // alongside false.
                element = null;
                return false;
            }
        }

        /// <summary>
        /// Secures the serialize to file path of the application.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="filePath"></param>
        /// <param name="backupFilePath"></param>
        /// <param name="objectToSerialize"></param>
        /// <param name="knownTypes"></param>
        public static void SecureSerializeInto<T>(string filePath, string backupFilePath, T objectToSerialize, params Type[] knownTypes)
        {
            // An empty value means no temporary path was built, which the check after the try
            // block relies on.
            var tempFile = string.Empty;

            try
            {
                // The temporary file goes into the target's own directory. If filePath has no
                // directory part, GetDirectoryName yields an empty string and the temp name ends
                // up relative to the current directory. A null filePath makes Combine throw
                // ArgumentNullException, which is rewrapped below.
                tempFile = Path.Combine(Path.GetDirectoryName(filePath), LantavoNewTools.GetTempFileName());
                using (var stream = new FileStream(tempFile, FileMode.Create))
                {
                    var serializer = new DataContractSerializer(typeof(T), knownTypes);
                    // Writes straight to the stream without StandardXmlWriterSettings, so this
                    // output is not indented the way SerializeInto's is.
                    serializer.WriteObject(stream, objectToSerialize);
                    LantavoTracer.TraceInfo("Successfully serialized instance of {0} to {1}", typeof(T).ToString(), filePath);
                }
            }
            catch (ArgumentNullException ex)
            {
                // Each listed exception is logged and rethrown as SerializationException with the
                // original kept as inner exception. Types not listed, such as
                // UnauthorizedAccessException, propagate unchanged. A SerializationException gets
                // wrapped once more.
                LantavoTracer.TraceException(ex);
                throw new SerializationException(ex.Message, ex);
            }
            catch (ArgumentException ex)
            {
                LantavoTracer.TraceException(ex);
                throw new SerializationException(ex.Message, ex);
            }
            catch (NotSupportedException ex)
            {
                LantavoTracer.TraceException(ex);
                throw new SerializationException(ex.Message, ex);
            }
            catch (PathTooLongException ex)
            {
                LantavoTracer.TraceException(ex);
                throw new SerializationException(ex.Message, ex);
            }
            catch (FileNotFoundException ex)
            {
                LantavoTracer.TraceException(ex);
                throw new SerializationException(ex.Message, ex);
            }
            catch (DirectoryNotFoundException ex)
            {
                LantavoTracer.TraceException(ex);
                throw new SerializationException(ex.Message, ex);
            }
            catch (IOException ex)
            {
                LantavoTracer.TraceException(ex);
                throw new SerializationException(ex.Message, ex);
            }
            catch (System.Security.SecurityException ex)
            {
                LantavoTracer.TraceException(ex);
                throw new SerializationException(ex.Message, ex);
            }
            catch (SerializationException ex)
            {
                LantavoTracer.TraceException(ex);
                throw new SerializationException(ex.Message, ex);
            }

            if (!string.IsNullOrEmpty(tempFile))
            {
                if (File.Exists(tempFile))
                {
                    // Reads the temporary file back with the same known types before anything
                    // existing is touched. An unreadable file makes DeserializeFrom throw, so the
                    // else branch is reached only when the read yields null, as a serialized null
                    // does.
                    if (DeserializeFrom<T>(tempFile, knownTypes) != null)
                    {
                        // Phase one moves the current file aside as the backup. Only IOException
                        // is retried: with up to 10 attempts and a 500 ms sleep after each of the
                        // first 9 failures, a persistent lock costs about 4.5 seconds before the
                        // 10th failure throws.
                        var succeded = false;
                        var retry = (byte)0;
                        do
                        {
                            try
                            {
                                // File.Move fails when its destination exists, so the old backup
                                // must be deleted first. It is deleted even when no current file
                                // exists to replace it.
                                if (File.Exists(backupFilePath))
                                {
                                    File.Delete(backupFilePath);
                                }

                                // On a first save there is no current file, so no backup is
                                // created and the method goes straight to moving the temp file
                                // into place.
                                if (File.Exists(filePath))
                                {
                                    File.Move(filePath, backupFilePath);
                                }

                                succeded = true;
                            }
                            catch (IOException ex)
                            {
                                retry++;
                                if (retry >= 10)
                                {
                                    LantavoTracer.TraceError("Could not create the backup of {0} at {1}.", filePath, backupFilePath);
                                    throw new SerializationException(ex.Message, ex);
                                }
                                System.Threading.Thread.Sleep(500);
                            }
                        }
                        while (!succeded);

                        // Resets the flag and counter so phase two gets its own 10 attempts.
                        succeded = false;
                        retry = 0;
                        do
                        {
                            try
                            {
                                // filePath has already been moved away, so this move normally
                                // succeeds. If all attempts fail, filePath is absent, the previous
                                // content sits at backupFilePath and the new content stays in the
                                // temporary file.
                                File.Move(tempFile, filePath);
                                succeded = true;
                            }
                            catch (IOException ex)
                            {
                                retry++;
                                if (retry >= 10)
                                {
                                    LantavoTracer.TraceError("Could not move the temporary file {0} to {1}.", tempFile, filePath);
                                    throw new SerializationException(ex.Message, ex);
                                }
                                System.Threading.Thread.Sleep(500);
                            }
                        }
                        while (!succeded);
                    }
                    else
                    {
                        throw new SerializationException(LantavoNewToolsPortable.ExceptionFormat("Could not deserialize the temp object from {0} for test.", tempFile));
                    }
                }
                else
                {
                    // Reached when the temporary file is gone right after being written, for
                    // example because another process removed it.
                    throw new SerializationException($"Could not serialize to the temporary file path {tempFile}.");
                }
            }
            else
            {
                throw new SerializationException("Could not create a valid temporary file path.");
            }
        }

        /// <summary>
        /// Serializes the content of an object to a xml file.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="filePath"></param>
        /// <param name="objectToSerialize"></param>
        /// <param name="knownTypes"></param>
        public static void SerializeInto<T>(string filePath, T objectToSerialize, params Type[] knownTypes)
        {
            // The standard settings indent with two spaces, omit the XML declaration and entitize
            // newlines inside text.
            SerializeInto<T>(filePath, StandardXmlWriterSettings, objectToSerialize, knownTypes);
        }

        /// <summary>
        /// Serializes the content of an object to a xml file.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="filePath"></param>
        /// <param name="xmlWriterSettings"></param>
        /// <param name="objectToSerialize"></param>
        /// <param name="knownTypes"></param>
        public static void SerializeInto<T>(string filePath, XmlWriterSettings xmlWriterSettings, T objectToSerialize, params Type[] knownTypes)
        {
            try
            {
                // Unlike SecureSerializeInto, this writes directly over filePath, so a failure
                // partway leaves a truncated file and no backup.
                using (var stream = new FileStream(filePath, FileMode.Create))
                {
                    var serializer = new DataContractSerializer(typeof(T), knownTypes);
                    // Passing null settings writes straight to the stream with the serializer's
                    // own defaults. The early return still disposes the stream through the using
                    // block.
                    if (xmlWriterSettings == null)
                    {
                        serializer.WriteObject(stream, objectToSerialize);
                        return;
                    }

                    // The XmlWriter is disposed before the FileStream, so its buffered output is
                    // flushed into the file before the file closes.
                    using (var xmlWriter = XmlWriter.Create(stream, xmlWriterSettings))
                    {
                        serializer.WriteObject(xmlWriter, objectToSerialize);
                    }
                }
            }
            catch (ArgumentNullException ex)
            {
                LantavoTracer.TraceException(ex);
                throw new SerializationException(ex.Message, ex);
            }
            catch (ArgumentException ex)
            {
                LantavoTracer.TraceException(ex);
                throw new SerializationException(ex.Message, ex);
            }
            catch (NotSupportedException ex)
            {
                LantavoTracer.TraceException(ex);
                throw new SerializationException(ex.Message, ex);
            }
            catch (PathTooLongException ex)
            {
                LantavoTracer.TraceException(ex);
                throw new SerializationException(ex.Message, ex);
            }
            catch (FileNotFoundException ex)
            {
                LantavoTracer.TraceException(ex);
                throw new SerializationException(ex.Message, ex);
            }
            catch (DirectoryNotFoundException ex)
            {
                LantavoTracer.TraceException(ex);
                throw new SerializationException(ex.Message, ex);
            }
            catch (IOException ex)
            {
                LantavoTracer.TraceException(ex);
                throw new SerializationException(ex.Message, ex);
            }
            catch (System.Security.SecurityException ex)
            {
                LantavoTracer.TraceException(ex);
                throw new SerializationException(ex.Message, ex);
            }
            catch (SerializationException ex)
            {
                LantavoTracer.TraceException(ex);
                throw new SerializationException(ex.Message, ex);
            }
        }

        /// <summary>
        /// Deserializes a single object with type <typeparamref name="T"></typeparamref> from a serialized file.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="filePath"></param>
        /// <param name="knownTypes"></param>
        public static T DeserializeFrom<T>(string filePath, params Type[] knownTypes)
        {
            try
            {
                // Read-only access lets files be read even when they are marked read-only. A
                // missing file throws FileNotFoundException, which is rewrapped below.
                using (var stream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                {
                    var serializer = new DataContractSerializer(typeof(T), knownTypes);
                    // The cast raises InvalidCastException if the stored root resolves to a type
                    // other than T. That case and malformed XML (XmlException) are caught here in
                    // addition to the file errors handled by the writers.
                    return (T)serializer.ReadObject(stream);
                }
            }
            catch (ArgumentNullException ex)
            {
                LantavoTracer.TraceException(ex);
                throw new SerializationException(ex.Message, ex);
            }
            catch (ArgumentException ex)
            {
                LantavoTracer.TraceException(ex);
                throw new SerializationException(ex.Message, ex);
            }
            catch (NotSupportedException ex)
            {
                LantavoTracer.TraceException(ex);
                throw new SerializationException(ex.Message, ex);
            }
            catch (PathTooLongException ex)
            {
                LantavoTracer.TraceException(ex);
                throw new SerializationException(ex.Message, ex);
            }
            catch (FileNotFoundException ex)
            {
                LantavoTracer.TraceException(ex);
                throw new SerializationException(ex.Message, ex);
            }
            catch (DirectoryNotFoundException ex)
            {
                LantavoTracer.TraceException(ex);
                throw new SerializationException(ex.Message, ex);
            }
            catch (IOException ex)
            {
                LantavoTracer.TraceException(ex);
                throw new SerializationException(ex.Message, ex);
            }
            catch (System.Security.SecurityException ex)
            {
                LantavoTracer.TraceException(ex);
                throw new SerializationException(ex.Message, ex);
            }
            catch (SerializationException ex)
            {
                LantavoTracer.TraceException(ex);
                throw new SerializationException(ex.Message, ex);
            }
            catch (InvalidCastException ex)
            {
                LantavoTracer.TraceException(ex);
                throw new SerializationException(ex.Message, ex);
            }
            catch (XmlException ex)
            {
                LantavoTracer.TraceException(ex);
                throw new SerializationException(ex.Message, ex);
            }
        }

        /// <summary>
        /// Entities to XML.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="entity">The entity.</param>
        /// <param name="extraTypes">The extra types.</param>
        [LantavoTraceEntryExit]
        public static string EntityToXml<T>(T entity, params Type[] extraTypes)
        {
            byte[] strBytes = null;
            // The parameterless UTF8Encoding emits no byte-order mark, so the bytes read back
            // start directly with the XML text.
            var e = new UTF8Encoding();

            try
            {
                // outStream tracks ownership of the MemoryStream: until the StreamWriter exists,
                // the finally block must dispose it. Once the writer is constructed it owns the
                // stream, and the variable is nulled so the stream is not disposed twice.
                MemoryStream outStream = null;

                try
                {
                    outStream = new System.IO.MemoryStream();
                    using (var sw = new StreamWriter(outStream, e))
                    {
                        outStream = null;
                        // Uses the cached serializer, so repeated calls with the same type and
                        // extra-type combination do not build a new one.
                        var ser = GetSerializer(typeof(T), extraTypes);
                        ser.Serialize(sw, entity);

                        // Length is read after Serialize has returned. The cast to int caps the
                        // result at int.MaxValue bytes.
                        int streamSize = (int)sw.BaseStream.Length;

                        strBytes = new byte[streamSize];
                        // The stream position sits at the end after writing, so it must be rewound
                        // before the bytes can be read back.
                        sw.BaseStream.Seek(0, SeekOrigin.Begin);
                        sw.BaseStream.Read(strBytes, 0, streamSize);
                    }
                }
                finally
                {
                    if (outStream != null)
                    {
                        outStream.Dispose();
                    }
                }

                // Decodes with the same encoding used for writing. The text includes the XML
                // declaration that XmlSerializer writes to a TextWriter, naming utf-8.
                return e.GetString(strBytes);
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
                // Any failure yields an empty string rather than an exception, so callers cannot
                // tell a failure from empty output without checking the trace.
                return string.Empty;
            }
        }

        /// <summary>
        /// Entities to XML.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="entity">The entity.</param>
        /// <param name="xmlStream">The xml stream.</param>
        /// <param name="serializer"></param>
        [LantavoTraceEntryExit]
        public static void EntityToXml<T>(T entity, Stream xmlStream, XmlSerializer serializer)
        {
            // The argument checks run outside the try, so these ArgumentNullExceptions reach the
            // caller without being traced.
            if (entity == null)
            {
                throw new ArgumentNullException("entity");
            }

            if (xmlStream == null)
            {
                throw new ArgumentNullException("xmlStream");
            }

            if (serializer == null)
            {
                throw new ArgumentNullException("serializer");
            }

            try
            {
                // Default settings, unlike StandardXmlWriterSettings, keep the XML declaration and
                // do not indent.
                var xsSettings = new XmlWriterSettings();

                // With default settings CloseOutput is false, so disposing the writer flushes it
                // but leaves the caller's stream open for further use.
                using (var writer = XmlWriter.Create(xmlStream, xsSettings))
                {
                    serializer.Serialize(writer, entity);
                }
            }
            catch (Exception ex)
            {
                // Logs only the message and exception type, then rethrows with the original stack
                // preserved.
                LantavoTracer.TraceExceptionMessageAndType(ex);
                throw;
            }
        }

        /// <summary>
        ///   Converts the XML to entity - V2 contains type
        /// </summary>
        public static T XmlToEntityV2<T>(Stream xmlStream, XmlSerializer serializer)
        {
            if (xmlStream == null)
            {
                throw new ArgumentNullException("xmlStream");
            }

            if (serializer == null)
            {
                throw new ArgumentNullException("serializer");
            }

            try
            {
                // Default reader settings leave the caller's stream open on dispose and reject any
                // DTD with an XmlException.
                using (var xmlReader = XmlReader.Create(xmlStream))
                {
                    return (T)serializer.Deserialize(xmlReader);
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
                throw;
            }
        }

        /// <summary>
        ///   Converts the XML to entity.
        /// </summary>
        public static T XmlToEntity<T>(Stream xmlStream, XmlSerializer serializer)
        {
            if (xmlStream == null)
            {
                throw new ArgumentNullException("xmlStream");
            }

            if (serializer == null)
            {
                throw new ArgumentNullException("serializer");
            }

            try
            {
                // XmlTextReader created from a stream closes that stream when disposed, unlike the
                // XmlReader.Create path in XmlToEntityV2.
                using (var xmlReader = new XmlTextReader(xmlStream))
                {
                    // With no resolver, external entities and DTD references are not fetched while
                    // reading.
                    xmlReader.XmlResolver = null;
                    return (T)serializer.Deserialize(xmlReader);
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
                throw;
            }
        }

        /// <summary>
        /// Converts the xml file to entity.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <param name="serializer"></param>
        public static T XmlToEntity<T>(string fileName, XmlSerializer serializer)
        {
            // Only the serializer is checked. A null fileName makes the FileStream constructor
            // throw ArgumentNullException, which is rewrapped below.
            if (serializer == null)
            {
                throw new ArgumentNullException("serializer");
            }

            try
            {
                using (FileStream readFileStream = new FileStream(fileName, FileMode.Open, FileAccess.Read))
                {
                    // The stream overload logs and rethrows first. XmlSerializer reports content
                    // errors as InvalidOperationException, so such errors are traced twice and
                    // then rewrapped here.
                    return XmlToEntity<T>(readFileStream, serializer);
                }
            }
            catch (ArgumentNullException ex)
            {
                LantavoTracer.TraceException(ex);
                throw new SerializationException(ex.Message, ex);
            }
            catch (ArgumentException ex)
            {
                LantavoTracer.TraceException(ex);
                throw new SerializationException(ex.Message, ex);
            }
            catch (NotSupportedException ex)
            {
                LantavoTracer.TraceException(ex);
                throw new SerializationException(ex.Message, ex);
            }
            catch (PathTooLongException ex)
            {
                LantavoTracer.TraceException(ex);
                throw new SerializationException(ex.Message, ex);
            }
            catch (FileNotFoundException ex)
            {
                LantavoTracer.TraceException(ex);
                throw new SerializationException(ex.Message, ex);
            }
            catch (DirectoryNotFoundException ex)
            {
                LantavoTracer.TraceException(ex);
                throw new SerializationException(ex.Message, ex);
            }
            catch (IOException ex)
            {
                LantavoTracer.TraceException(ex);
                throw new SerializationException(ex.Message, ex);
            }
            catch (System.Security.SecurityException ex)
            {
                LantavoTracer.TraceException(ex);
                throw new SerializationException(ex.Message, ex);
            }
            catch (InvalidOperationException ex)
            {
                LantavoTracer.TraceException(ex);
                throw new SerializationException(ex.Message, ex);
            }
        }

        /// <summary>
        ///   Gets the header of an XML-File
        /// </summary>
        /// <param name="fullPath">.Xml-File to be read from</param>
        public static LantavoHeader GetXmlHeader(string fullPath)
        {
            LantavoHeader xmlHeader = null;

            try
            {
                // The header lives in its own namespace and may appear anywhere in the document;
                // the XPath takes the first LantavoHeader element.
                XmlSerializer headerSerializer = new XmlSerializer(typeof(LantavoHeader), "http://tempuri.org/LantavoXml.xsd");
                XmlDocument doc = new XmlDocument();
                // With no resolver, loading the document does not fetch external resources
                // referenced by it.
                doc.XmlResolver = null;
                doc.Load(fullPath);
                XmlNamespaceManager ns = new XmlNamespaceManager(doc.NameTable);
                ns.AddNamespace("ns", "http://tempuri.org/LantavoXml.xsd");

                // When the file has no header element, SelectSingleNode yields null, and the
                // resulting failure is caught below, leaving the result null.
                using (XmlNodeReader mynodereader = new XmlNodeReader(doc.SelectSingleNode("//ns:LantavoHeader", ns)))
                {
                    // Only the header subtree is deserialized, so the rest of the document never
                    // has to match LantavoHeader.
                    xmlHeader = (LantavoHeader)headerSerializer.Deserialize(mynodereader);
                }
            }
            catch (Exception ex)
            {
                // Every failure, including a missing file, ends in a null result rather than an
                // exception.
                LantavoTracer.TraceException(ex);
            }

            return xmlHeader;
        }

        /// <summary>
        ///   Checks whether the new file has a higher version number than the existing old file
        /// </summary>
        public static bool XmlNeedsToBeUpdated(string newPath, string oldPath)
        {
            // Starts as true, so a missing old file always counts as needing the update.
            bool result = true;
            if (File.Exists(oldPath))
            {
                LantavoHeader xmlNewFileHeader = GetXmlHeader(newPath);

                // The new file must carry a readable header. The ArgumentException thrown here is
                // caught and traced by ReplaceXmlIfNecessary, so the copy is skipped.
                if (xmlNewFileHeader == null)
                {
                    LantavoTracer.TraceError("XML file {0} has no readable header", newPath);
                    throw new ArgumentException("XML file unreadable", "newPath");
                }

                LantavoHeader xmlOldFileHeader = GetXmlHeader(oldPath);

                // An old file with an unreadable header leaves the result true, so it gets
                // overwritten.
                if (xmlOldFileHeader != null)
                {
                    // System.Version compares components numerically, so old "1.2" against new
                    // "1.10" means 2 < 10 and the file is updated, whereas a string compare would
                    // say the opposite. Malformed version strings throw from the Version
                    // constructor.
                    Version oldVersion = new Version(xmlOldFileHeader.XmlFile.Version);
                    Version newVersion = new Version(xmlNewFileHeader.XmlFile.Version);

                    // Equal versions keep the old file. Because an omitted build component counts
                    // as -1, old "1.2" is lower than new "1.2.0" and still gets updated.
                    if (oldVersion.CompareTo(newVersion) >= 0)
                    {
                        result = false;
                    }
                }
            }

            return result;
        }

        /// <summary>
        ///   Replaces the xml if it comes from a newer client release version.
        /// </summary>
        /// <param name="xmlName">Name of the xml</param>
        /// <param name="sourceFolder">Folder where the new client data are in</param>
        /// <param name="targetFolder">Folder where the misc data are to be</param>
        public static void ReplaceXmlIfNecessary(string xmlName, string sourceFolder, string targetFolder)
        {
            string oldPath = Path.Combine(targetFolder, xmlName);
            string newPath = Path.Combine(sourceFolder, xmlName);
            try
            {
                if (XmlNeedsToBeUpdated(newPath, oldPath))
                {
                    // Overwrite is enabled, so the existing target is replaced in place.
                    File.Copy(newPath, oldPath, true);
                    LantavoTracer.TraceInfo("Successfully updated {0}", xmlName);
                }
            }
            catch (IOException ex)
            {
                // Only these four exception families are traced and swallowed. A FormatException
                // from a malformed version string, for example, propagates to the caller.
                LantavoTracer.TraceException(ex);
            }
            catch (NotSupportedException ex)
            {
                LantavoTracer.TraceException(ex);
            }
            catch (UnauthorizedAccessException ex)
            {
                LantavoTracer.TraceException(ex);
            }
            catch (ArgumentException ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }
    }
}
