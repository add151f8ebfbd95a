/*
 * Turns a FrontLineOutSettings tree into an order.xml file in a given folder. Print first mirrors
 * the settings as a tree of XmlSettings nodes, each with a name, attributes, child nodes and
 * optional text. The root is frontline, with batch elements under it, order elements under each
 * batch and image elements under each order. WriteXml then streams that tree through an
 * XmlTextWriter, using the recursive WriteXmlElement. Write failures come back as false plus the
 * exception message rather than as an exception.
 */
using System.Collections.Generic;
using System.Xml;
using System.IO;
using System;

namespace FrontLineOutput
{
    public class Output
    {
        /// <summary>
        /// Only the writing step is inside a try block; an exception thrown while building the node
        /// tree still reaches the caller.
        /// </summary>
        public bool Print(string outputFolder, FrontLineOutSettings frontLineOutSettings, out string msg)
        {
            List<XmlSettings> xmlSettings = new List<XmlSettings>();
            XmlSettings xmlSettingFrontline = new XmlSettings("frontline");
            xmlSettings.Add(xmlSettingFrontline);

            xmlSettingFrontline.Attributes.Add("removeAfterProcess", frontLineOutSettings.RemoveAfterProcess);

            foreach (var batch in frontLineOutSettings.Batches)
            {
                XmlSettings xmlSettingBatch = new XmlSettings("batch");
                xmlSettingBatch.Attributes.Add("code", batch.BatchCode);
                // Device and customerID are added before any order, and children are written in
                // list order, so they always come first inside a batch.
                xmlSettingBatch.XmlSubSettings.Add(GetSetting("device", batch.Device));
                xmlSettingBatch.XmlSubSettings.Add(GetSetting("customerID", batch.CustomerId));
                xmlSettingFrontline.XmlSubSettings.Add(xmlSettingBatch);

                foreach (var order in batch.Orders)
                {
                    XmlSettings xmlSettingOrder = new XmlSettings("order");
                    // The order node is attached before its images are added; this works because
                    // the list keeps a reference to the node.
                    xmlSettingBatch.XmlSubSettings.Add(xmlSettingOrder);
                    xmlSettingOrder.Attributes.Add("sort", order.Sort);

                    foreach (var image in order.Images)
                    {
                        xmlSettingOrder.XmlSubSettings.Add(AddImage(image));
                    }
                }
            }

            // The file name is fixed, so each call writes to the same order.xml and replaces any
            // earlier one in that folder.
            string orderFilePath = Path.Combine(outputFolder, "order.xml");
            return WriteXml(orderFilePath, xmlSettings, out msg);
        }

        private string GetPath(string path, string ordernumber)
        {
            int i = 0;
            return GetPath(path, ordernumber, ref i);
        }
        /// <summary>
        /// Tries path/ordernumber, then ordernumber1, ordernumber2 and so on, until no directory
        /// with that name exists. For example, if "A" and "A1" exist, it returns path/A2. Only
        /// directories are checked, not files.
        /// </summary>
        private string GetPath(string path, string ordernumber, ref int counter)
        {
            string newPath;
            if (counter > 0)
            {
                newPath = Path.Combine(path, ordernumber + counter.ToString());
            }
            else
            {
                newPath = Path.Combine(path, ordernumber);
            }

            if (Directory.Exists(newPath))
            {
                counter++;
                return GetPath(path, ordernumber, ref counter);
            }
            else
            {
                return newPath;
            }
        }

        private XmlSettings AddImage(FrontLineOutSettings.Batch.Order.Image image)
        {
            // Quantity and rotationAngle become attributes. The path and both back-print rows
            // become child elements whose text is written as CDATA.
            XmlSettings xmlSettingImage = new XmlSettings("image")
            {
                Attributes = { { "quantity", image.Quantity }, { "rotationAngle", image.RotationAngle } }
            };

            XmlSettings xmlSettingPath = new XmlSettings("path");
            xmlSettingPath.VDataType = XmlSettings.DataType.Data;
            xmlSettingPath.Value = image.Path;
            xmlSettingImage.XmlSubSettings.Add(xmlSettingPath);
            XmlSettings xmlSettingBackPrint1 = new XmlSettings("backPrint1");
            xmlSettingBackPrint1.Attributes.Add("row", "1");
            xmlSettingBackPrint1.Value = image.BackprintRow1;
            xmlSettingBackPrint1.VDataType = XmlSettings.DataType.Data;
            xmlSettingImage.XmlSubSettings.Add(xmlSettingBackPrint1);

            XmlSettings xmlSettingBackPrint2 = new XmlSettings("backPrint2");
            xmlSettingBackPrint2.Attributes.Add("row", "2");
            xmlSettingBackPrint2.VDataType = XmlSettings.DataType.Data;
            xmlSettingBackPrint2.Value = image.BackprintRow2;
            xmlSettingImage.XmlSubSettings.Add(xmlSettingBackPrint2);

            return xmlSettingImage;
        }

        /// <summary>
        /// VDataType keeps its default of String, so the value is written as escaped text rather
        /// than CDATA.
        /// </summary>
        private XmlSettings GetSetting(string name, string value)
        {
            return new XmlSettings(name) { Value = value };
        }


        private bool WriteXml(string filename, List<XmlSettings> xmlSettings, out string msg)
        {
            try
            {
                XmlTextWriter objXmlTextWriter = new XmlTextWriter(filename, System.Text.Encoding.UTF8);
                objXmlTextWriter.Formatting = System.Xml.Formatting.Indented;
                objXmlTextWriter.WriteStartDocument();
                foreach (var xmlsetting in xmlSettings)
                {
                    WriteXmlElement(objXmlTextWriter, xmlsetting);
                }

                // WriteEndDocument also closes any elements that are still open before the writer
                // is flushed and closed.
                objXmlTextWriter.WriteEndDocument();
                objXmlTextWriter.Flush();
                objXmlTextWriter.Close();
                msg = "";
                return true;
            }
            catch (Exception ex)
            {
                msg = ex.Message;
            }
            return false;
        }

        /// <summary>
        /// Writes the start tag and attributes, then the child elements, then the text, so any text
        /// follows the children. A null or whitespace Value writes no text, which gives an empty
        /// element, such as backPrint2 with only its row attribute when BackprintRow2 is null. It
        /// always returns true.
        /// </summary>
        private bool WriteXmlElement(XmlTextWriter objXmlTextWriter, XmlSettings xmlSettingse)
        {
            WriteXmlElement(objXmlTextWriter, xmlSettingse.Name, xmlSettingse.Attributes);
            foreach (var xmlSubSetting in xmlSettingse.XmlSubSettings)
            {
                WriteXmlElement(objXmlTextWriter, xmlSubSetting);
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
        /// Opens the element but never closes it, so the caller must call WriteEndElement after
        /// writing the children. A null or empty attribute value is written as an empty attribute,
        /// such as code="" when BatchCode is null.
        /// </summary>
        private bool WriteXmlElement(XmlTextWriter objXmlTextWriter, string element, Dictionary<string, string> attributes)
        {
            objXmlTextWriter.WriteStartElement(element);
            foreach (var attribute in attributes)
            {
                objXmlTextWriter.WriteStartAttribute(attribute.Key);
                if (string.IsNullOrEmpty(attribute.Value))
                {
                    objXmlTextWriter.WriteValue("");
                }
                else
                {
                    objXmlTextWriter.WriteValue(attribute.Value);
                }
                objXmlTextWriter.WriteEndAttribute();
            }
            return true;

        }


        /// <summary>
        /// An in-memory node mirroring one XML element: its name, its attributes, its ordered
        /// children and an optional text value.
        /// </summary>
        public class XmlSettings
        {
            public string Name;
            public string Value;
            public Dictionary<string, string> Attributes = new Dictionary<string, string>();
            public List<XmlSettings> XmlSubSettings = new List<XmlSettings>();
            /// <summary>
            /// Left unset, this is String, the enum's first member, so the value is escaped text
            /// unless a node is set to Data for CDATA.
            /// </summary>
            public DataType VDataType;
            public XmlSettings(string name)
            {
                Name = name;
            }

            public enum DataType
            {
                String,
                Data
            }
        }
    }
}
