/*
 * Writes an object to an XML file with XmlSerializer and reads one back into an existing object.
 * Reading first deserializes a fresh object of the same runtime type. It then copies each public,
 * non-indexed property that has both a getter and a setter into the target, so existing references
 * to the target stay valid.
 */
using System.IO;
using System.Xml.Serialization;

namespace UtilityLib
{
    public static class XmlExtensions
    {
        public static void XmlSerialize(this object obj, string fileName)
        {
            using (var writer = new StreamWriter(fileName))
            {
                new XmlSerializer(obj.GetType()).Serialize(writer, obj);
            }
        }

        /// <summary>
        /// Reads the file and copies its public read/write properties into this same object.
        /// </summary>
        public static void XmlDeserialize(this object obj, string fileName)
        {
            object loaded;
            using (var reader = new StreamReader(fileName))
            {
                loaded = new XmlSerializer(obj.GetType()).Deserialize(reader);
            }
            foreach (var property in obj.GetType().GetProperties())
            {
                // Get-only properties and indexers are skipped because they cannot be set or need
                // arguments. The copy assigns references, so a nested object such as EmailSetup is
                // replaced by the loaded one, not merged with it.
                if (property.GetGetMethod() != null && property.GetSetMethod() != null && property.GetIndexParameters().Length == 0)
                {
                    property.SetValue(obj, property.GetValue(loaded));
                }
            }
        }
    }
}
