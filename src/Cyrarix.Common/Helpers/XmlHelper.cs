/*
 * Load and Save are inverses for any T that XmlSerializer can handle; each opens the file only for
 * the length of the call.
 */
using System.IO;
using System.Xml.Serialization;

namespace Cyrarix.Common.Helpers
{
    /// <summary>
    /// Loads and saves settings files with the XmlSerializer.
    /// </summary>
    public static class XmlHelper
    {
        public static T Load<T>(string path)
        {
            // A missing file throws FileNotFoundException.
            using (var reader = new StreamReader(path))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
            }
        }

        public static void Save<T>(string path, T obj)
        {
            // false overwrites an existing file rather than appending to it.
            using (var writer = new StreamWriter(path, false))
            {
                new XmlSerializer(typeof(T)).Serialize(writer, obj);
            }
        }
    }
}
