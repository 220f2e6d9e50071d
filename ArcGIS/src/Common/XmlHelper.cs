/*
 * Converts between XML and objects with XmlSerializer, reading from a file path or a stream and
 * writing to a file. Every method catches all exceptions and signals failure with null or false. A
 * missing file, malformed XML or a type mismatch therefore all look the same to the caller.
 */
using System;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace ArcGIS.Common
{
    public static class XmlHelper
    {
        public static T Xml2Object<T>(string xmlPath) where T : class
        {
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(T));
                using (var sr = new System.IO.StreamReader(xmlPath))
                {
                    var obj = serializer.Deserialize(sr) as T;
                    return obj;
                }
            }
            catch (Exception exx)
            {
                return null;
            }
        }

        /// <summary>
        /// Disposing the StreamReader also closes xmlStream, so the caller cannot reuse the stream
        /// afterwards.
        /// </summary>
        public static T Xml2Object<T>(this System.IO.Stream xmlStream) where T : class
        {
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(T));
                using (var sr = new System.IO.StreamReader(xmlStream))
                {
                    var obj = serializer.Deserialize(sr) as T;
                    return obj;
                }
            }
            catch (Exception exx)
            {
                return null;
            }
        }

        /// <summary>
        /// Returns false for a null obj, since obj.GetType then throws inside the try.
        /// </summary>
        public static bool Object2Xml(string xmlSavePath, object obj)
        {
            try
            {
                // FileMode.Create replaces any existing file at the path.
                using (System.IO.FileStream fs = new System.IO.FileStream(xmlSavePath, System.IO.FileMode.Create, System.IO.FileAccess.ReadWrite))
                {
                    XmlSerializer serializer = new XmlSerializer(obj.GetType());
                    XmlWriterSettings settings = new XmlWriterSettings();
                    settings.Indent = true;
                    settings.OmitXmlDeclaration = true;
                    settings.Encoding = Encoding.UTF8;
                    XmlWriter xw = XmlWriter.Create(fs, settings);
                    // Mapping an empty prefix here keeps the serializer from adding its default
                    // xsi and xsd declarations to the root element.
                    XmlSerializerNamespaces names = new XmlSerializerNamespaces(new[] { new XmlQualifiedName(String.Empty, "aa") });
                    serializer.Serialize(xw, obj, names);
                    fs.Close();
                    return true;
                }
            }
            catch (Exception exx)
            {
                return false;
            }
        }
    }
}
