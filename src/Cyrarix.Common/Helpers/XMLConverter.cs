using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using Cyrarix.Common.DTOs;

namespace Cyrarix.Common.Helpers
{
    /// <summary>
    /// XmlSerializer round trip for the XML that the REST service and the PowerShell client
    /// exchange.
    /// </summary>
    public static class XMLConverter
    {
        public static XElement ToXElement(object obj)
        {
            var document = new XDocument();
            using (XmlWriter writer = document.CreateWriter())
            {
                new XmlSerializer(obj.GetType()).Serialize(writer, obj);
            }
            return document.Root;
        }

        public static T FromXElement<T>(XElement xElement)
        {
            using (XmlReader reader = xElement.CreateReader())
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
            }
        }

        /// <summary>
        /// An empty string (a response without a value) gives the default of T.
        /// </summary>
        public static T FromXElement<T>(string xml)
        {
            if (string.IsNullOrEmpty(xml))
            {
                return default(T);
            }

            using (var reader = new StringReader(xml))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
            }
        }

        /// <summary>
        /// Writes no XML declaration: the client sends the string as UTF-8 bytes, and a
        /// StringWriter would declare utf-16.
        /// </summary>
        public static string ConvertObjectToXmlString(object obj)
        {
            var settings = new XmlWriterSettings { OmitXmlDeclaration = true, Encoding = Encoding.UTF8 };
            var builder = new StringBuilder();
            using (XmlWriter writer = XmlWriter.Create(builder, settings))
            {
                new XmlSerializer(obj.GetType()).Serialize(writer, obj);
            }
            return builder.ToString();
        }

        public static ResponseModel ConvertXmlToResponseModel(string xml)
        {
            return FromXElement<ResponseModel>(XElement.Parse(xml));
        }
    }
}
