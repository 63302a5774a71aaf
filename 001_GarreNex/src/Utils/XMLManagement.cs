/*
 * Static helpers that read a T from, or write a T to, a UTF-8 XML file with XmlSerializer.
 */
using System.IO;
using System.Text;
using System.Xml.Serialization;

namespace GarreNex.Utils
{
    public class XMLManagement<T>
    {
        public static T ReadFromXML(string iPath)
        {
            using (var sr = new StreamReader(iPath, Encoding.UTF8))
            {
                var serializer = new XmlSerializer(typeof(T));
                // Deserialize throws InvalidOperationException when the XML does not match T.
                return (T)serializer.Deserialize(sr);
            }
        }

        public static void SaveToXML(string iPath, T val)
        {
            // The false argument overwrites an existing file instead of appending to it.
            StreamWriter myWriter = new(iPath, false, Encoding.UTF8);
            XmlSerializer mySerializer = new(typeof(T));
            mySerializer.Serialize(myWriter, val);
            myWriter.Close();
        }
    }
}
