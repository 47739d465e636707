/*
 * Writes an object of type T to an XML file and reads it back with XmlSerializer; each call builds
 * a fresh serializer for typeof(T).
 */
using System.IO;

using System.Xml.Serialization;

namespace Thorlabs.QEPAS.Shared.Common
{
    public class SerializeHelper
    {
        public static void Serialize<T>(string fileName, T obj)
        {
            XmlSerializerNamespaces nameSpace = new XmlSerializerNamespaces();
            // Registering an empty prefix and namespace stops the serializer from writing the
            // default xsi and xsd declarations on the root element; File.Create below overwrites
            // any existing file.
            nameSpace.Add("", "");
            XmlSerializer serializer = new XmlSerializer(typeof(T));
            using (FileStream fs = File.Create(fileName))
            {
                serializer.Serialize(fs, obj, nameSpace);
            }
        }

        public static void Deserialize<T>(string fileName, ref T obj)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(T));
            using (FileStream fs = File.OpenRead(fileName))
            {
                // obj is assigned only after deserialization succeeds, so on an exception the
                // caller's value is left unchanged.
                obj = (T)serializer.Deserialize(fs);
            }
        }
    }
}
