using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace RoesBridgeOutput
{
    /// <summary>
    /// Writes an order as the XML the ROES server takes, and reads the server's reply.
    /// <para>The order: one element per class, an attribute per member (names in lower case, null
    /// members left out), lists inside an element named after them:</para>
    /// <code>
    /// &lt;order orderno custno labid orbid orbpwd&gt;
    ///   &lt;customer firstname lastname email/&gt;
    ///   &lt;shippingmethod&gt;...&lt;/shippingmethod&gt;
    ///   &lt;shippingaddress firstname lastname address1 address2 city state zip phone/&gt;
    ///   &lt;images&gt;&lt;image id uri filename urlun urlpw size height width/&gt;&lt;/images&gt;
    ///   &lt;items&gt;&lt;item id qty price totalprice&gt;
    ///     &lt;itemtemplate id bounds label layoutfile&gt;&lt;nodes&gt;
    ///       &lt;node id nodecrop nodeinput bounds rotation&gt;&lt;nodeimage id crop/&gt;&lt;/node&gt;
    ///     &lt;/nodes&gt;&lt;/itemtemplate&gt;
    ///   &lt;/item&gt;&lt;/items&gt;
    ///   &lt;options&gt;&lt;option id label price quantity/&gt;&lt;/options&gt;
    ///   &lt;totals producttotal orderoptionstotal shippingtotal taxtotal totalprice/&gt;
    ///   &lt;specialinstructions&gt;...&lt;/specialinstructions&gt;
    ///   &lt;extras&gt;&lt;extra name="..."&gt;...&lt;/extra&gt;&lt;/extras&gt;
    /// &lt;/order&gt;
    /// </code>
    /// <para>The reply: <c>&lt;response status="success"/&gt;</c>, or a status other than success with
    /// the reason in <c>&lt;message&gt;</c>.</para>
    /// </summary>
    public static class RoesBridge
    {
        /// <summary>
        /// Writes the order to path (UTF-8) and returns the same XML text, the payload to post.
        /// Each entry of extras becomes an &lt;extra&gt; element.
        /// </summary>
        public static string Savexml(Order order, string path, Dictionary<string, string> extras)
        {
            var root = new XElement("order",
                Attr("orderno", order.OrderNo),
                Attr("custno", order.CustNo),
                Attr("labid", order.LabId),
                Attr("orbid", order.OrbId),
                Attr("orbpwd", order.OrbPwd));

            if (order.Customer != null)
            {
                root.Add(new XElement("customer",
                    Attr("firstname", order.Customer.Firstname),
                    Attr("lastname", order.Customer.Lastname),
                    Attr("email", order.Customer.Email)));
            }

            if (order.Shippingmethod != null)
            {
                root.Add(new XElement("shippingmethod", order.Shippingmethod));
            }

            var address = order.Shippingaddress;
            if (address != null)
            {
                root.Add(new XElement("shippingaddress",
                    Attr("firstname", address.Firstname),
                    Attr("lastname", address.Lastname),
                    Attr("address1", address.Address1),
                    Attr("address2", address.Address2),
                    Attr("city", address.City),
                    Attr("state", address.State),
                    Attr("zip", address.Zip),
                    Attr("phone", address.Phone)));
            }

            root.Add(new XElement("images", order.Images.Select(i => new XElement("image",
                Attr("id", i.Id),
                Attr("uri", i.Uri?.ToString()),
                Attr("filename", i.Filename),
                Attr("urlun", i.Urlun),
                Attr("urlpw", i.Urlpw),
                Attr("size", i.Size),
                Attr("height", i.Height),
                Attr("width", i.Width)))));

            root.Add(new XElement("items", order.Items.Select(i => new XElement("item",
                Attr("id", i.Id),
                Attr("qty", i.Qty.ToString()),
                Attr("price", i.Price),
                Attr("totalprice", i.Totalprice),
                new XElement("itemtemplate",
                    Attr("id", i.ItemTemplate.Id),
                    Attr("bounds", i.ItemTemplate.Bounds),
                    Attr("label", i.ItemTemplate.Label),
                    Attr("layoutfile", i.ItemTemplate.Layoutfile),
                    new XElement("nodes", i.ItemTemplate.Nodes.Select(n => new XElement("node",
                        Attr("id", n.Id),
                        Attr("nodecrop", n.NodeCrop.ToString().ToLowerInvariant()),
                        Attr("nodeinput", n.NodeInput.ToString().ToLowerInvariant()),
                        Attr("bounds", n.Bounds),
                        Attr("rotation", n.Rotation),
                        new XElement("nodeimage",
                            Attr("id", n.NodeImage.Id),
                            Attr("crop", n.NodeImage.Crop))))))))));

            root.Add(new XElement("options", order.Options.Select(o => new XElement("option",
                Attr("id", o.Id),
                Attr("label", o.Label),
                Attr("price", o.Price),
                Attr("quantity", o.Quantity)))));

            if (order.Totals != null)
            {
                root.Add(new XElement("totals",
                    Attr("producttotal", order.Totals.Producttotal),
                    Attr("orderoptionstotal", order.Totals.Orderoptionstotal),
                    Attr("shippingtotal", order.Totals.Shippingtotal),
                    Attr("taxtotal", order.Totals.Taxtotal),
                    Attr("totalprice", order.Totals.Totalprice)));
            }

            if (order.Specialinstructions != null)
            {
                root.Add(new XElement("specialinstructions", order.Specialinstructions));
            }

            if (extras != null && extras.Count > 0)
            {
                root.Add(new XElement("extras", extras.Select(e => new XElement("extra", Attr("name", e.Key), e.Value))));
            }

            var xml = new XDeclaration("1.0", "utf-8", null) + Environment.NewLine + root;
            File.WriteAllText(path, xml, new UTF8Encoding(false));
            return xml;
        }

        /// <summary>
        /// The status of the server's reply ("success" when the order was taken). Otherwise err holds
        /// the reply's message, or why the reply could not be read; a reply without a status gives
        /// "error".
        /// </summary>
        public static string GetResponse(string reply, out string err)
        {
            err = null;
            XElement root;
            try
            {
                root = XElement.Parse(reply ?? "");
            }
            catch (XmlException ex)
            {
                err = $"Unreadable reply ({ex.Message}): {reply}";
                return "error";
            }

            var status = ((string)root.Attribute("status"))?.Trim();
            if (status == "success")
            {
                return status;
            }

            err = ((string)root.Element("message"))?.Trim();
            if (string.IsNullOrEmpty(err))
            {
                err = $"No message in the reply: {reply}";
            }

            return string.IsNullOrEmpty(status) ? "error" : status;
        }

        private static XAttribute Attr(string name, string value)
        {
            return value == null ? null : new XAttribute(name, value);
        }
    }
}
