/*
 * Converts between XML files and objects with XmlSerializer, turning every failure into a null or
 * false result instead of an exception. Xml2Object reads with DTDs prohibited and no resolver, and
 * Object2Xml writes indented UTF-8 without an XML declaration.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace Setup
{
    public class XmlHelper
    {
        /// <summary>
        /// to deserialize the xml file into an object of the given type.
        /// </summary>
        /// <param name="xmlPath"></param>
        /// <param name="type"></param>
        /// <returns>the object, or null if it failed.</returns>
        public static object Xml2Object(string xmlPath, Type type)
        {
            try
            {
                // The serializer is built for the caller's type. Any failure in building it,
                // opening the file or deserializing lands in the catch below and yields null, so
                // callers must test for null.
                XmlSerializer serializer = new XmlSerializer(type);
                XmlReaderSettings readerSettings = new XmlReaderSettings();
                // A DOCTYPE in the input makes the reader throw, which becomes a null result; with
                // no resolver, no external resources are fetched while reading.
                readerSettings.DtdProcessing = DtdProcessing.Prohibit;
                readerSettings.XmlResolver = null;
                using (StreamReader reader = new StreamReader(xmlPath))
                using (XmlReader xmlReader = XmlReader.Create(reader, readerSettings))
                {
                    return serializer.Deserialize(xmlReader);
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// to serialize the object into the xml file.
        /// </summary>
        /// <param name="xmlSavePath"></param>
        /// <param name="obj"></param>
        /// <returns>true if it succeeded.</returns>
        public static bool Object2Xml(string xmlSavePath, object obj)
        {
            try
            {
                // FileMode.Create truncates an existing file before serializing, so a later
                // failure in this block can leave the file empty or partial while false is
                // returned. A null obj also ends here as false.
                using (FileStream fs = new FileStream(xmlSavePath, FileMode.Create, FileAccess.ReadWrite))
                {
                    XmlSerializer serializer = new XmlSerializer(obj.GetType());
                    XmlWriterSettings writerSettings = new XmlWriterSettings();
                    writerSettings.Indent = true;
                    writerSettings.OmitXmlDeclaration = true;
                    writerSettings.Encoding = Encoding.UTF8;
                    using (XmlWriter writer = XmlWriter.Create(fs, writerSettings))
                    {
                        // Passing an explicit namespace set keeps the serializer from writing its
                        // default xsi and xsd prefix declarations.
                        XmlSerializerNamespaces namespaces = new XmlSerializerNamespaces(
                            new XmlQualifiedName[] { new XmlQualifiedName(string.Empty, "aa") });
                        serializer.Serialize(writer, obj, namespaces);
                    }
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
