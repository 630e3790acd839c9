using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;

namespace De.DorraRo
{
    /// <summary>
    /// The content of a list XML file (presets, activation lists, job templates): the header and
    /// the list, written and read as a data contract. The root element is named
    /// "LantavoHelperListXml" for every list, as the preset file migration expects.
    /// </summary>
    [DataContract(Name = "LantavoHelperListXml")]
    public class LantavoHelperListXml<T>
    {
        [DataMember]
        public LantavoHeader XmlHeader { get; set; }

        [DataMember]
        public List<T> List { get; set; }

        /// <summary>
        /// The full path of the list file in the directory.
        /// </summary>
        public static string GetXmlFilePath(string listDirectory, string listFileName)
        {
            if (string.IsNullOrEmpty(listFileName))
                throw new ArgumentException("Invalid file name", nameof(listFileName));
            return Path.Combine(listDirectory ?? string.Empty, listFileName);
        }

        /// <summary>
        /// A new header naming the file, its version and this module, written now.
        /// </summary>
        public static LantavoHeader GetXmlHeader(string listFileName, int version)
        {
            var header = new LantavoHeader { CreationDate = DateTime.Now };
            header.XmlFile.Name = listFileName;
            header.XmlFile.Version = version.ToString(System.Globalization.CultureInfo.InvariantCulture);
            header.ReaderModule.Name = typeof(LantavoHelperListXml<T>).Assembly.FullName;
            return header;
        }

        /// <summary>
        /// Reads the file; throws <see cref="SerializationException"/> when its content cannot be read.
        /// Returns null when the file does not exist.
        /// </summary>
        public static LantavoHelperListXml<T> DeserializeFromXmlFile(string xmlFilePath)
        {
            if (!File.Exists(xmlFilePath))
                return null;
            try
            {
                return LantavoNewTools.FromFile<LantavoHelperListXml<T>>(xmlFilePath);
            }
            catch (System.Xml.XmlException e)
            {
                throw new SerializationException(e.Message, e);
            }
        }

        /// <summary>
        /// Writes header and list to the file; throws <see cref="SerializationException"/> when they cannot be written.
        /// </summary>
        public static void SerializeIntoXmlFile(string xmlFilePath, LantavoHeader xmlHeader, List<T> list)
        {
            try
            {
                LantavoNewTools.ToFile(xmlFilePath, new LantavoHelperListXml<T> { XmlHeader = xmlHeader, List = list });
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is InvalidDataContractException)
            {
                throw new SerializationException(e.Message, e);
            }
        }

        /// <summary>
        /// As <see cref="DeserializeFromXmlFile"/>, but a file that cannot be read is traced and gives null.
        /// </summary>
        public static LantavoHelperListXml<T> ReadXmlFile(string xmlFilePath)
        {
            try
            {
                return DeserializeFromXmlFile(xmlFilePath);
            }
            catch (Exception e) when (e is SerializationException || e is IOException || e is UnauthorizedAccessException)
            {
                LantavoTracer.TraceExceptionMessageAndType(e);
                return null;
            }
        }

        /// <summary>
        /// As <see cref="SerializeIntoXmlFile"/>; returns whether the file was written.
        /// </summary>
        public static bool WriteXmlFile(string xmlFilePath, LantavoHeader xmlHeader, List<T> list)
        {
            try
            {
                SerializeIntoXmlFile(xmlFilePath, xmlHeader, list);
                return true;
            }
            catch (SerializationException e)
            {
                LantavoTracer.TraceExceptionMessageAndType(e);
                return false;
            }
        }
    }
}
