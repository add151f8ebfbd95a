/*
 * Serializes an Order as XML to the given path, creating or overwriting the file.
 */
using OMPrintInterfaces.Order;
using System.IO;
using System.Xml.Serialization;
using MeldaNia;

namespace Output
{
    public static class Printorder2Xml
    {
        public static void WriteXmlDocument(Order printOrder, string path)
        {
            var ns = new XmlSerializerNamespaces();
            // An empty prefix and namespace stop the serializer from adding the default xsi and
            // xsd declarations to the root element.
            ns.Add("", "");

            // Writing to the file
            using (var fileStream = File.Create(path))
            {
                var xmlSerializer = new XmlSerializer(typeof(Order));
                xmlSerializer.Serialize(fileStream, printOrder,ns);
            }
        }
    }
}
