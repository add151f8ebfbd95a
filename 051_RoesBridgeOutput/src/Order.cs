/*
 * Model of an order that RoesBridge.Savexml writes as XML, one element per class and an attribute
 * per member. Order, Image, Item and Option take their identifying values in the constructor and
 * keep them read-only, and the rest is set afterwards. The lists, each item's template and each
 * node's image are created with their owner and have no setter, so callers fill them instead of
 * replacing them. Prices and totals are plain strings, passed into the XML as given.
 */
using System;
using System.Collections.Generic;

namespace RoesBridgeOutput
{
    /// <summary>
    /// One order for the ROES server: who sends it (ORB id and password, lab), for whom, the images
    /// and the items printed from them. RoesBridge.Savexml writes it as XML.
    /// </summary>
    public class Order
    {
        public Order(string orderNo, string custNo, string labId, string orbId, string orbPwd)
        {
            OrderNo = orderNo;
            CustNo = custNo;
            LabId = labId;
            OrbId = orbId;
            OrbPwd = orbPwd;
        }

        public string OrderNo { get; }
        public string CustNo { get; }
        public string LabId { get; }
        public string OrbId { get; }
        public string OrbPwd { get; }

        /// <summary>
        /// Null leaves the customer element out, and the same holds for the shipping method,
        /// address, totals and special instructions.
        /// </summary>
        public Customer Customer { get; set; }
        public string Shippingmethod { get; set; }
        public ShippingAddress Shippingaddress { get; set; }
        /// <summary>
        /// Savexml writes the images, items and options elements even when these lists are empty.
        /// </summary>
        public List<Image> Images { get; } = new List<Image>();
        public List<Item> Items { get; } = new List<Item>();
        public List<Option> Options { get; } = new List<Option>();
        /// <summary>
        /// Savexml neither computes these amounts nor checks them against the items.
        /// </summary>
        public Totals Totals { get; set; }
        public string Specialinstructions { get; set; }
    }

    public class Customer
    {
        public string Firstname { get; set; }
        public string Lastname { get; set; }
        public string Email { get; set; }
    }

    public class ShippingAddress
    {
        public string Firstname { get; set; }
        public string Lastname { get; set; }
        public string Address1 { get; set; }
        public string Address2 { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string Zip { get; set; }
        public string Phone { get; set; }
    }

    /// <summary>
    /// An image the server fetches from Uri (with Urlun/Urlpw when the address needs a login).
    /// </summary>
    public class Image
    {
        public Image(string id, Uri uri)
        {
            Id = id;
            Uri = uri;
        }

        public string Id { get; }
        public Uri Uri { get; }
        public string Filename { get; set; }
        public string Urlun { get; set; }
        public string Urlpw { get; set; }
        public string Size { get; set; }
        public string Height { get; set; }
        public string Width { get; set; }
    }

    public class Item
    {
        public Item(string id, int qty)
        {
            Id = id;
            Qty = qty;
        }

        public string Id { get; }
        /// <summary>
        /// The one numeric member that Savexml converts itself: a quantity of 3 is written as
        /// qty="3".
        /// </summary>
        public int Qty { get; }
        public string Price { get; set; }
        public string Totalprice { get; set; }
        /// <summary>
        /// Always present, so every item element gets an itemtemplate child, which has no
        /// attributes when none are set.
        /// </summary>
        public ItemTemplate ItemTemplate { get; } = new ItemTemplate();
    }

    /// <summary>
    /// The product an item is printed as; its nodes place the images on it.
    /// </summary>
    public class ItemTemplate
    {
        public string Id { get; set; }
        public string Bounds { get; set; }
        public string Label { get; set; }
        public string Layoutfile { get; set; }
        public List<Node> Nodes { get; } = new List<Node>();
    }

    public class Node
    {
        public string Id { get; set; }
        /// <summary>
        /// A value type, so it is always written; left unset it is Uncropped, written in lower case
        /// as "uncropped".
        /// </summary>
        public NodeCrop NodeCrop { get; set; }
        /// <summary>
        /// Likewise always written; left unset it is Image, written as "image".
        /// </summary>
        public NodeInput NodeInput { get; set; }
        public string Bounds { get; set; }
        public string Rotation { get; set; }
        /// <summary>
        /// Always present, so every node element carries a nodeimage child.
        /// </summary>
        public NodeImage NodeImage { get; } = new NodeImage();
    }

    /// <summary>
    /// The image (by its Image.Id) a node shows, and its crop.
    /// </summary>
    public class NodeImage
    {
        public string Id { get; set; }
        public string Crop { get; set; }
    }

    public enum NodeCrop
    {
        Uncropped
    }

    public enum NodeInput
    {
        Image
    }

    public class Option
    {
        public Option(string id, string label)
        {
            Id = id;
            Label = label;
        }

        public string Id { get; }
        public string Label { get; }
        public string Price { get; set; }
        /// <summary>
        /// A string here, unlike Item.Qty, and written as given.
        /// </summary>
        public string Quantity { get; set; }
    }

    public class Totals
    {
        public string Producttotal { get; set; }
        public string Orderoptionstotal { get; set; }
        public string Shippingtotal { get; set; }
        public string Taxtotal { get; set; }
        public string Totalprice { get; set; }
    }
}
