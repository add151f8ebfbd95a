/*
 * Saves per-file colour corrections to an XML file and reads them back into AdjustData lists. On
 * save, SaveAdjusts keeps only entries with a non-zero colour value. XMLSetup turns them into an
 * XmlSettings tree: a root holding one corrections element per entry, each with five child value
 * elements. WriteXmlElement then writes that tree recursively through an XmlTextWriter. On load,
 * ReadXml streams the file with XmlTextReader, starting a new AdjustData at each corrections
 * element and filling it from the CDATA sections that follow. Both directions retry on IOException
 * with a one-second pause, so a file that is locked for a short time can still be read or written.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Media.Imaging;
using System.Xml;
using ImageInterfaces;

namespace ColorAdjustment
{
    public class XmlData
    {
        /// <summary>
        /// In-memory element tree built before writing: Name is the tag, Attributes go on the start
        /// tag, XmlSubSettings are written as nested children, and a non-blank Value is written
        /// after the children.
        /// </summary>
        internal class XmlSettings
        {
            public enum DataType
            {
                String,
                Data
            }

            public Dictionary<string, string> Attributes = new Dictionary<string, string>();
            public string Name;
            public string Value;

            /// <summary>
            /// Data writes Value as a CDATA section and String writes it as escaped text; ReadXml
            /// reads only CDATA, so values meant to be read back must use Data.
            /// </summary>
            public XmlSettings.DataType VDataType;
            public List<XmlSettings> XmlSubSettings = new List<XmlSettings>();

            public XmlSettings(string name)
            {
                Name = name;
            }
        }

        /// <summary>
        /// One saved entry; filename is stored in the corrections element's filename attribute,
        /// while folder is neither written nor read here.
        /// </summary>
        public class AdjustData
        {
            public string folder;
            private string _filename;
            public string filename
            {
                get { return _filename; }
                set
                {
                    _filename = value;
                }
            }

            /// <summary>
            /// Starts with increment 3, and ReadXml replaces it with the increment taken from the
            /// file.
            /// </summary>
            public AdjustValuesEventArgs AdjustValues = new AdjustValuesEventArgs(3);
        }

        /// <summary>
        /// Returns null for a missing file and for any read failure, but an existing file with no
        /// corrections gives an empty list, so callers can tell these cases apart.
        /// </summary>
        public static List<AdjustData> ReadAdjusts(string orderPath)
        {
            if (!File.Exists(orderPath))
                return null;
            try
            {
                return ReadAdjusts(orderPath, 5);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Rewrites the whole file with only entries whose IsSet is true, so an entry reset to all
        /// zeros is dropped on the next save. Nothing is written for a null list, which leaves any
        /// existing file unchanged; an empty list leaves the file with no corrections.
        /// </summary>
        public static void SaveAdjusts(string orderPath, List<AdjustData> adjustValues)
        {
            if (adjustValues == null)
                return;

            // Each entry is copied into a new AdjustData that shares the same AdjustValues
            // instance; only filename and values carry over, not folder.
            List<AdjustData> AdjustValues = new List<AdjustData>();
            foreach (AdjustData adjustValue in adjustValues)
            {
                AdjustData ld = new AdjustData();
                ld.filename = adjustValue.filename;
                ld.AdjustValues = adjustValue.AdjustValues;
                // IsSet ignores Increment and Rotation, so an entry whose five colour values are
                // all zero is left out of the file.
                if(ld.AdjustValues.IsSet)
                    AdjustValues.Add(ld);
            }

            XmlSettings settings = XMLSetup("fileModifiers", AdjustValues);

           
            WriteXml(orderPath, settings, 5);
        }

        /// <summary>
        /// When count reaches zero after repeated IOExceptions, this returns null, not an empty
        /// list, so a file that stays locked is reported as a read failure.
        /// </summary>
        private static List<AdjustData> ReadAdjusts(string filename, int count)
        {
            // Count starts at 5 from the public overload, so a file that keeps throwing
            // IOException is tried five times, with about five seconds of waiting in total.
            if (count == 0)
                return null;

            try
            {
                return ReadXml(filename);
            }
            catch (XmlException)
            {
                // Malformed XML is not retried, because reading the same content again would fail
                // in the same way.
                return null;
            }
            catch (IOException)
            {
                System.Threading.Thread.Sleep(1000);
                return ReadAdjusts(filename, count - 1);  //Recursive
            }
            catch (Exception)
            {
                // This also catches the FormatException or OverflowException thrown by sbyte.Parse
                // in ReadXml, so one bad value discards the whole list.
                return null;
            }

        }

        
        /// <summary>
        /// Each corrections element gets increment and filename attributes and red, green, blue,
        /// density and contrast children in that order; Rotation is not put into the tree.
        /// </summary>
        private static XmlSettings XMLSetup(string name, List<AdjustData> adjustData)
        {
            XmlSettings settings = new XmlSettings(name);

            foreach (var adjustValue in adjustData)
            {
                XmlSettings sett = new XmlSettings("corrections");
                sett.Attributes.Add("increment", adjustValue.AdjustValues.Increment.ToString());
                // A null filename is accepted here, because the attribute writer turns it into an
                // empty value.
                sett.Attributes.Add("filename", adjustValue.filename);
                sett.XmlSubSettings.Add(GetColorSetting("red", adjustValue.AdjustValues.Red));
                sett.XmlSubSettings.Add(GetColorSetting("green", adjustValue.AdjustValues.Green));
                sett.XmlSubSettings.Add(GetColorSetting("blue", adjustValue.AdjustValues.Blue));
                sett.XmlSubSettings.Add(GetColorSetting("density", adjustValue.AdjustValues.Density));
                sett.XmlSubSettings.Add(GetColorSetting("contrast", adjustValue.AdjustValues.Contrast));
                settings.XmlSubSettings.Add(sett);
            }
            return settings;
        }

        /// <summary>
        /// Zero is written as "0", which is not blank, so every colour element gets a CDATA value
        /// even when the colour is unset.
        /// </summary>
        private static XmlSettings GetColorSetting(string color, sbyte data)
        {
            return new XmlData.XmlSettings(color) { VDataType = XmlSettings.DataType.Data, Value = data.ToString() };
        }

        /// <summary>
        /// Maps the four Rotation members to "0" through "3"; any other value leaves Value null,
        /// and the element is then written with no content.
        /// </summary>
        private static XmlSettings GetColorSetting(string color, Rotation data)
        {
            XmlSettings settings = new XmlData.XmlSettings(color);
            settings.VDataType = XmlSettings.DataType.Data;

            switch (data)
            {
                case Rotation.Rotate0:
                    settings.Value = "0";
                    break;
                case Rotation.Rotate90:
                    settings.Value = "1";
                    break;
                case Rotation.Rotate180:
                    settings.Value = "2";
                    break;
                case Rotation.Rotate270:
                    settings.Value = "3";
                    break;
            }
            return settings;
        }

        /// <summary>
        /// Creates or overwrites the file as indented UTF-8 XML, and any exception that is not an
        /// IOException is wrapped before it is rethrown.
        /// </summary>
        private static void WriteXml(string filename, XmlSettings xmlSettings, int count)
        {
            try
            {
                using (var writer = new XmlTextWriter(filename, Encoding.UTF8))
                {
                    writer.Formatting = Formatting.Indented;
                    writer.WriteStartDocument();

                    WriteXmlElement(writer, xmlSettings);

                    writer.WriteEndDocument();
                    writer.Flush();
                    writer.Close();
                }
            }
            catch (IOException e)
            {
                // Calls run with count 5, 4, 3, 2, 1, 0 and -1, so a file that stays locked is
                // tried seven times before this throws.
                if (count < 0)
                    throw new Exception("File save error", e);
                System.Threading.Thread.Sleep(1000);
                // The retry runs inside this catch block, so an exception it throws goes straight
                // to the caller and is not caught by the catch clauses below.
                WriteXml(filename, xmlSettings, count - 1);
            }
            catch (System.Xml.XmlException ex)
            {
                throw new Exception("Unable to save xml data", ex);
            }
            catch (Exception ex)
            {
                // Any other failure, for example UnauthorizedAccessException, which is not an
                // IOException, is wrapped with the same message as XML errors.
                throw new Exception("Unable to save xml data", ex);
            }
        }

        /// <summary>
        /// Reads the file as a flat stream, not a tree, keeping three pieces of state between
        /// nodes: the entry being filled (data), the value tag opened last (current) and the last
        /// increment seen.
        /// </summary>
        private static List<AdjustData> ReadXml(string filename)
        {
            List<AdjustData> adjustData = new List<AdjustData>();
            // A missing file here gives an empty list, unlike the null returned by the public
            // ReadAdjusts.
            if (!File.Exists(filename))
                return adjustData; //No file yet

            using (XmlTextReader reader = new XmlTextReader(filename))
            {
                // DTDs are rejected and no resolver is set, so the reader does not load external
                // entities or documents.
                reader.DtdProcessing = DtdProcessing.Prohibit;
                reader.XmlResolver = null;
                string current = "";
                AdjustData data = null;
                // Increment carries over between entries: a corrections element whose increment
                // attribute is missing or unparsable reuses the previous entry's value, and the
                // first such entry gets 3. For example, attributes "6", missing and "x" give 6, 6
                // and 6.
                byte increment = 3;
                while (reader.Read())
                {
                    // Node Type determines which type of Xml node was read
                    switch (reader.NodeType)
                    {
                        case XmlNodeType.Element:
                            string element = reader.Name;
                            switch (element)
                            {
                                case "corrections":
                                    string adjustFilename = reader.GetAttribute("filename");
                                    byte parsedIncrement;
                                    if (byte.TryParse(reader.GetAttribute("increment"), out parsedIncrement))
                                        increment = parsedIncrement;
                                    // An entry is added to the list only when the next corrections
                                    // element starts; the last entry is added after the loop.
                                    if (data != null) 
                                        adjustData.Add(data);

                                    data = new AdjustData();
                                    data.filename = adjustFilename;
                                    data.AdjustValues.Increment = increment;
                                    break;
                                // A value tag only selects which field the next CDATA node fills;
                                // the number itself is in that CDATA node, not in the element.
                                case "red":
                                    current = "r";
                                    break;
                                case "green":
                                    current = "g";
                                    break;
                                case "blue":
                                    current = "b";
                                    break;
                                case "density":
                                    current = "d";
                                    break;
                                case "contrast":
                                    current = "c";
                                    break;
                                case "rotation":
                                    break;
                            }
                            break;
                        // Only CDATA content is read, which matches what the writer produces for
                        // Data; a plain text value such as <red>5</red> is skipped.
                        case XmlNodeType.CDATA:
                            switch (current)
                            {
                                case "r":
                                    // The null check skips any value that appears before the first
                                    // corrections element.
                                    if (data != null)
                                        data.AdjustValues.Red = sbyte.Parse(reader.Value);
                                    break;
                                case "g":
                                    if (data != null)
                                        data.AdjustValues.Green = sbyte.Parse(reader.Value);
                                    break;
                                case "b":
                                    if (data != null)
                                        data.AdjustValues.Blue = sbyte.Parse(reader.Value);
                                    break;
                                case "d":
                                    if (data != null)
                                        data.AdjustValues.Density = sbyte.Parse(reader.Value);
                                    break;
                                case "c":
                                    if (data != null)
                                        data.AdjustValues.Contrast = sbyte.Parse(reader.Value);
                                    break;
                                case "o":
                                    int num;
                                    if (data != null && int.TryParse(reader.Value, out num))
                                        data.AdjustValues.Rotation = (Rotation)num;
                                    break;
                            }
                            break;
                        case XmlNodeType.Text:
                            string text = reader.Value;
                            break;
                        case XmlNodeType.Attribute:
                            break;
                        case XmlNodeType.EndElement:
                            break;
                    }

                }
                reader.Close();
                // Without this step the last corrections element would be lost, because it is
                // never followed by another one.
                if (data != null) 
                    adjustData.Add(data);

                return adjustData;
            }
        }

        private static void ChildDisplay(XmlNode xnod, int level)
        {
            string line = new string(' ', level * 2);

            if (xnod.NodeType == XmlNodeType.Element)
            {
                XmlNamedNodeMap attributes = xnod.Attributes;
                if (attributes != null)
                {
                    for (int i = 0; i < attributes.Count; i++) 
                    { 

                    }
                }
            }
            if (xnod.HasChildNodes)
            {
                XmlNode chid;
                for (chid = xnod.FirstChild; chid != null; chid = chid.NextSibling)
                {
                    ChildDisplay(chid, level + 1);
                }
            }
        }

        /// <summary>
        /// Writes depth-first: the start tag and attributes, then every child, then the value if it
        /// is not blank, then the end tag. A node that has only children closes right after them.
        /// Always returns true.
        /// </summary>
        private static bool WriteXmlElement(XmlTextWriter objXmlTextWriter, XmlSettings xmlSettingse)
        {
            WriteXmlElement(objXmlTextWriter, xmlSettingse.Name, xmlSettingse.Attributes);

            foreach (XmlSettings sub in xmlSettingse.XmlSubSettings)
            {
                WriteXmlElement(objXmlTextWriter, sub);
            }

            if (!string.IsNullOrWhiteSpace(xmlSettingse.Value))
            {
                if (xmlSettingse.VDataType == XmlSettings.DataType.Data)
                {
                    objXmlTextWriter.WriteCData(xmlSettingse.Value);
                }
                else
                {
                    objXmlTextWriter.WriteString(xmlSettingse.Value);
                }
            }
            objXmlTextWriter.WriteEndElement();
            return true;
        }

        /// <summary>
        /// Opens the element and writes its attributes but does not close it; the caller must write
        /// the content and call WriteEndElement.
        /// </summary>
        private static bool WriteXmlElement(XmlTextWriter objXmlTextWriter, string element, Dictionary<string, string> attributes)
        {
            objXmlTextWriter.WriteStartElement(element);

            foreach (KeyValuePair<string, string> attribute in attributes)
            {
                objXmlTextWriter.WriteStartAttribute(attribute.Key);
                // A null or empty value is written as an empty string, so the attribute is still
                // present in the output.
                if (string.IsNullOrEmpty(attribute.Value))
                    objXmlTextWriter.WriteValue("");
                else
                    objXmlTextWriter.WriteValue(attribute.Value);

                objXmlTextWriter.WriteEndAttribute();
            }

            return true;
        }

    }
}
