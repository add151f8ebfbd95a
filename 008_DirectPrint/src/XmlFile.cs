/*
 * Reads typed objects from the printer's XML files and writes objects back as XML. Every Read
 * method follows one pattern: it reads the whole file into a buffer and deserializes it from
 * memory. It returns either the object with an empty error string, or null with the exception
 * message. Malformed content, which XmlSerializer reports as InvalidOperationException, fails at
 * once. Other failures, such as a file still locked by its writer, are retried after a one-second
 * sleep until count drops below zero.
 */
using System;
using System.IO;
using System.Threading;
using System.Xml;
using System.Xml.Serialization;

namespace DirectPrint
{
    public static class XmlFile
    {
        /// <summary>
        /// Held only by Save, so two Save calls in this process never write at once; the Read
        /// methods and SaveNoHeader do not take it.
        /// </summary>
        static readonly object XmlLock = new object();

        public static (Command xmlObject, string error) ReadCommand(string file, int count = 5)
        {
            try
            {
                var xmlSerializer = new XmlSerializer(typeof(Command));
                // FileMode.Open alone asks for read and write access and shares only reading. A
                // missing file, a read-only file or one another process holds for writing
                // therefore throws and goes to the retry branch.
                using (var st = new FileStream(file, FileMode.Open))
                {
                    byte[] buffer = new byte[st.Length];
                    st.Read(buffer, 0, (int)st.Length);
                    using (var memoryStream = new MemoryStream(buffer))
                    {
                        var obj = xmlSerializer.Deserialize(memoryStream);
                        return ((Command)obj, string.Empty);
                    }
                }
            }
            catch (InvalidOperationException e)
            {
                // Covers malformed XML or a root element that does not match Command, and is never
                // retried.
                return (null, e.Message);
            }
            catch (Exception ex2)
            {
                // With the default of 5, attempts run with count 5, 4, 3, 2, 1, 0 and -1: seven
                // tries and six one-second sleeps, about six seconds, before the last message is
                // returned. A caller passing a negative count gets a single try.
                if (count < 0)
                {
                    return (null, ex2.Message);
                }

                // Each retry blocks the calling thread for the full second and recurses, adding
                // one stack frame per attempt.
                Thread.Sleep(1000);
                return ReadCommand(file, --count);
            }
        }

        public static (PrintingOrderDX100 xmlObject, string error) ReadOrderDX100(string file, int count = 5)
        {
            try
            {
                // Same read and retry pattern as ReadCommand; the XmlRoot attribute means the
                // file's root element must be DX100.
                var xmlSerializer = new XmlSerializer(typeof(PrintingOrderDX100));
                using (var st = new FileStream(file, FileMode.Open))
                {
                    byte[] buffer = new byte[st.Length];
                    st.Read(buffer, 0, (int)st.Length);
                    using (var memoryStream = new MemoryStream(buffer))
                    {
                        var obj = xmlSerializer.Deserialize(memoryStream);
                        return ((PrintingOrderDX100)obj, string.Empty);
                    }
                }
            }
            catch (InvalidOperationException e)
            {
                return (null, e.Message);
            }
            catch (Exception ex2)
            {
                if (count < 0)
                {
                    return (null, ex2.Message);
                }

                Thread.Sleep(1000);
                return ReadOrderDX100(file, --count);
            }
        }

        public static (PrintingOrderD700 xmlObject, string error) ReadOrderD700(string file, int count = 5)
        {
            try
            {
                // Here the root element must be D700, so a DX100 file fails at once with
                // InvalidOperationException.
                var xmlSerializer = new XmlSerializer(typeof(PrintingOrderD700));
                using (var st = new FileStream(file, FileMode.Open))
                {
                    byte[] buffer = new byte[st.Length];
                    st.Read(buffer, 0, (int)st.Length);
                    using (var memoryStream = new MemoryStream(buffer))
                    {
                        var obj = xmlSerializer.Deserialize(memoryStream);
                        return ((PrintingOrderD700)obj, string.Empty);
                    }
                }
            }
            catch (InvalidOperationException e)
            {
                return (null, e.Message);
            }
            catch (Exception ex2)
            {
                if (count < 0)
                {
                    return (null, ex2.Message);
                }

                Thread.Sleep(1000);
                return ReadOrderD700(file, --count);
            }
        }

        public static (LogMessages xmlObject, string error) ReadLogMessages(string file, int count = 5)
        {
            try
            {
                // Same pattern for LogMessages, whose root element defaults to the class name.
                var xmlSerializer = new XmlSerializer(typeof(LogMessages));
                using (var st = new FileStream(file, FileMode.Open))
                {
                    byte[] buffer = new byte[st.Length];
                    st.Read(buffer, 0, (int)st.Length);
                    using (var memoryStream = new MemoryStream(buffer))
                    {
                        var obj = xmlSerializer.Deserialize(memoryStream);
                        return ((LogMessages)obj, string.Empty);
                    }
                }
            }
            catch (InvalidOperationException e)
            {
                return (null, e.Message);
            }
            catch (Exception ex2)
            {
                if (count < 0)
                {
                    return (null, ex2.Message);
                }

                Thread.Sleep(1000);
                return ReadLogMessages(file, --count);
            }
        }

        public static (PrinterStatusList xmlObject, string error) ReadPrintStatus(string file, int count = 5)
        {
            try
            {
                // Expects a PrinterStatusList root holding a Printers element with one child per
                // printer.
                var xmlSerializer = new XmlSerializer(typeof(PrinterStatusList));
                using (var st = new FileStream(file, FileMode.Open))
                {
                    byte[] buffer = new byte[st.Length];
                    st.Read(buffer, 0, (int)st.Length);
                    using (var memoryStream = new MemoryStream(buffer))
                    {
                        var obj = xmlSerializer.Deserialize(memoryStream);
                        return ((PrinterStatusList)obj, string.Empty);
                    }
                }
            }
            catch (InvalidOperationException e)
            {
                return (null, e.Message);
            }
            catch (Exception ex2)
            {
                if (count < 0)
                {
                    return (null, ex2.Message);
                }

                Thread.Sleep(1000);
                return ReadPrintStatus(file, --count);
            }
        }

        public static (OrderStatus xmlObject, string error) ReadOrderStatus(string file, int count = 5)
        {
            try
            {
                var xmlSerializer = new XmlSerializer(typeof(OrderStatus));
                // Opens with read access only, so a file marked read-only can be read here, unlike
                // in the methods that pass only FileMode.Open.
                using (var st = new FileStream(file, FileMode.Open, FileAccess.Read))
                {
                    byte[] buffer = new byte[st.Length];
                    st.Read(buffer, 0, (int)st.Length);
                    using (var memoryStream = new MemoryStream(buffer))
                    {
                        var obj = xmlSerializer.Deserialize(memoryStream);
                        var ret = ((OrderStatus)obj, string.Empty);
                        // Closes the handle before returning; the using block then disposes the
                        // already closed stream, which is allowed.
                        st.Close();
                        return ret;
                    }
                }
            }
            catch (InvalidOperationException e)
            {
                return (null, e.Message);
            }
            catch (Exception ex2)
            {
                if (count < 0)
                {
                    return (null, ex2.Message);
                }

                Thread.Sleep(1000);
                return ReadOrderStatus(file, --count);
            }
        }

        public static (Error xmlObject, string error) ReadErrorStatus(string file, int count = 5)
        {
            try
            {
                // Fills only Error's string properties; its [XmlIgnore] fields come back at their
                // defaults.
                var xmlSerializer = new XmlSerializer(typeof(Error));
                using (var st = new FileStream(file, FileMode.Open))
                {
                    byte[] buffer = new byte[st.Length];
                    st.Read(buffer, 0, (int)st.Length);
                    using (var memoryStream = new MemoryStream(buffer))
                    {
                        var obj = xmlSerializer.Deserialize(memoryStream);
                        return ((Error)obj, string.Empty);
                    }
                }
            }
            catch (InvalidOperationException e)
            {
                return (null, e.Message);
            }
            catch (Exception ex2)
            {
                if (count < 0)
                {
                    return (null, ex2.Message);
                }

                Thread.Sleep(1000);
                return ReadErrorStatus(file, --count);
            }
        }

        public static (LogMessages xmlObject, string error) ReadReportStatus(string file, int count = 5)
        {
            try
            {
                var xmlSerializer = new XmlSerializer(typeof(LogMessages));
                using (var st = new FileStream(file, FileMode.Open, FileAccess.Read))
                {
                    byte[] buffer = new byte[st.Length];
                    st.Read(buffer, 0, (int)st.Length);
                    using (var memoryStream = new MemoryStream(buffer))
                    {
                        var obj = xmlSerializer.Deserialize(memoryStream);
                        return ((LogMessages)obj, string.Empty);
                    }
                }
            }
            catch (FileNotFoundException fnotex)
            {
                // A missing file returns at once here. The other Read methods treat it as
                // retryable and keep trying for about six seconds.
                return (null, fnotex.Message);
            }
            catch (InvalidOperationException e)
            {
                return (null, e.Message);
            }
            catch (Exception ex2)
            {
                if (count < 0)
                {
                    return (null, ex2.Message);
                }

                Thread.Sleep(1000);
                return ReadReportStatus(file, --count);
            }
        }

        public static void Save(object xmlObject, string path)
        {
            lock (XmlLock)
            {
                // The runtime type picks the serializer, so a PrintingOrderD700 passed as object
                // is written with its D700 root.
                var type = xmlObject.GetType();
                var namespaces = new XmlSerializerNamespaces();
                // Mapping the empty prefix to the empty namespace stops the xsi and xsd
                // declarations XmlSerializer otherwise adds to the root.
                namespaces.Add("", "");

                // File.Create truncates an existing file, so a reader can see it empty or partly
                // written until serialization ends.
                using (var fileStream = File.Create(path))
                {
                    var serializer = new XmlSerializer(type);
                    serializer.Serialize(fileStream, xmlObject, namespaces);
                }
            }
        }
        /// <summary>
        /// Writes the same elements as Save but with no XML declaration and no indentation, and
        /// without taking XmlLock.
        /// </summary>
        public static void SaveNoHeader(object xmlObject, string path)
        {
            {
                var type = xmlObject.GetType();
                var namespaces = new XmlSerializerNamespaces();
                namespaces.Add("", "");

                using (var fileStream = File.Create(path))
                {
                    var serializer = new XmlSerializer(type);
                    var wSettings = new XmlWriterSettings
                    {
                        OmitXmlDeclaration = true,
                        ConformanceLevel = ConformanceLevel.Auto,
                        Indent = false
                    };
                    var writer = XmlWriter.Create(fileStream, wSettings);
                    serializer.Serialize(writer, xmlObject, namespaces);

                }
            }
        }
        private static string SerializeToString(object value)
        {
            // An empty qualified name works like Add("", "") in Save: no namespace declarations on
            // the root.
            var ns = new XmlSerializerNamespaces(new[] { XmlQualifiedName.Empty });
            var xmlserializer = new XmlSerializer(value.GetType());
            var settings = new XmlWriterSettings();
            settings.Indent = true;
            // Leaving out the declaration also avoids the utf-16 encoding a StringWriter would
            // report in it.
            settings.OmitXmlDeclaration = true;

            using (var stringWriter = new StringWriter())
            {
                using (var writer = XmlWriter.Create(stringWriter, settings))
                {
                    xmlserializer.Serialize(writer, value, ns);
                    return stringWriter.ToString();
                }
            }
        }
    }
}
