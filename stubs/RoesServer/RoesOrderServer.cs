// Stand-in for the ROES order server (the OpenROESBridge servlet that 036's PrintRoes posts to),
// which can't be had here. It listens on 127.0.0.1 on a free port, reads each POSTed order as
// 051_RoesBridgeOutput's RoesBridge.Savexml writes it, and answers as RoesBridge.GetResponse reads:
// <response status="success" orderno="..."/> for a well-formed order from the known account with
// images and items, else <response status="error"><message>why</message></response>.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;

namespace RoesServer
{
	public sealed class RoesOrderServer : IDisposable
	{
		private readonly HttpListener _listener = new HttpListener();
		private readonly string _orbId, _orbPwd, _labId;

		/// <summary>Starts listening; the account defaults to the ROES test account (test/test/test).</summary>
		public RoesOrderServer(string orbId = "test", string orbPwd = "test", string labId = "test")
		{
			_orbId = orbId;
			_orbPwd = orbPwd;
			_labId = labId;
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			var port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			Url = $"http://127.0.0.1:{port}/OpenROESBridge/OpenROESBridgeServlet/";
			_listener.Prefixes.Add(Url);
			_listener.Start();
			Task.Run(Serve);
		}

		/// <summary>The address to post orders to.</summary>
		public string Url { get; }

		private async Task Serve()
		{
			while (_listener.IsListening)
			{
				HttpListenerContext context;
				try
				{
					context = await _listener.GetContextAsync();
				}
				catch (Exception) when (!_listener.IsListening)
				{
					return;
				}

				string body;
				using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
				{
					body = reader.ReadToEnd();
				}

				string orderNo = null;
				var error = context.Request.HttpMethod != "POST" ? "Orders must be posted" : CheckOrder(body, out orderNo);
				var reply = error == null
					? new XElement("response", new XAttribute("status", "success"), new XAttribute("orderno", orderNo))
					: new XElement("response", new XAttribute("status", "error"), new XElement("message", error));
				var bytes = Encoding.UTF8.GetBytes(reply.ToString());
				context.Response.ContentType = "text/xml; charset=utf-8";
				context.Response.ContentLength64 = bytes.Length;
				context.Response.OutputStream.Write(bytes, 0, bytes.Length);
				context.Response.Close();
			}
		}

		/// <summary>Why the order can't be taken, or null when it can.</summary>
		private string CheckOrder(string body, out string orderNo)
		{
			orderNo = null;
			XElement order;
			try
			{
				order = XElement.Parse(body);
			}
			catch (XmlException ex)
			{
				return "Not an order: " + ex.Message;
			}

			if (order.Name != "order") return "Not an order: <" + order.Name + ">";
			orderNo = (string)order.Attribute("orderno");
			if (string.IsNullOrWhiteSpace(orderNo)) return "Missing order number";
			if ((string)order.Attribute("orbid") != _orbId || (string)order.Attribute("orbpwd") != _orbPwd)
				return "Unknown ORB id or password";
			if ((string)order.Attribute("labid") != _labId) return "Unknown lab id";

			var imageIds = new HashSet<string>();
			foreach (var image in order.Elements("images").Elements("image"))
			{
				var id = (string)image.Attribute("id");
				if (string.IsNullOrEmpty(id) || !imageIds.Add(id)) return "Image without a unique id";
				if (!Uri.TryCreate((string)image.Attribute("uri"), UriKind.Absolute, out _)) return $"Image {id} has no address";
			}
			if (imageIds.Count == 0) return "No images";

			var items = order.Elements("items").Elements("item").ToList();
			if (items.Count == 0) return "No items";
			foreach (var item in items)
			{
				var id = (string)item.Attribute("id");
				if (!int.TryParse((string)item.Attribute("qty"), out var qty) || qty < 1) return $"Item {id} has no quantity";
				var nodes = item.Elements("itemtemplate").Elements("nodes").Elements("node").ToList();
				if (nodes.Count == 0) return $"Item {id} has no nodes";
				foreach (var node in nodes)
				{
					if (!imageIds.Contains((string)node.Element("nodeimage")?.Attribute("id") ?? ""))
						return $"Item {id} names an image the order lacks";
				}
			}

			return null;
		}

		public void Dispose()
		{
			_listener.Close();
		}
	}
}
