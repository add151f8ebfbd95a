/*
 * Sends an order the way PrintRoes does to a local ROES order server: Savexml writes the order
 * XML, the XML is POSTed, and GetResponse reads the reply. The tests cover an order that is taken,
 * rejections for a missing image or a wrong password, and a reply that is not XML. xUnit makes a
 * new class instance for each test, so each test has its own server and folder, which Dispose
 * releases.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using RoesBridgeOutput;
using RoesBridgeOutput.HttpPost;
using RoesServer;
using Xunit;

namespace Tests
{
	// PrintRoes (036) shows WPF message boxes, so it cannot run under Mono; these tests send an order
	// the way it does (Order, RoesBridge.Savexml, MyWebRequest POST, RoesBridge.GetResponse) to the
	// stand-in ROES server on 127.0.0.1.
	public class RoesBridgeTests : IDisposable
	{
		/// <summary>
		/// One server per test instance; its Url is where Send posts.
		/// </summary>
		private readonly RoesOrderServer _server = new RoesOrderServer();
		private readonly string _folder = Path.Combine(Path.GetTempPath(), "roes" + Guid.NewGuid().ToString("N"));

		public RoesBridgeTests() => Directory.CreateDirectory(_folder);

		public void Dispose()
		{
			_server.Dispose();
			Directory.Delete(_folder, true);
		}

		// As PrintRoes builds it: one image on a 4x6 item, the fixed option, totals and a comment.
		private static Order NewOrder(string orbPwd = "test", bool withImage = true)
		{
			// The last constructor argument is the ORB password, which the "wrong" case uses to
			// get a rejection.
			var order = new Order("1042", "Ann Lee", "test", "test", orbPwd)
			{
				Customer = new Customer { Firstname = "Ann", Lastname = "Lee", Email = "ann@example.com" },
				Shippingmethod = "",
				Shippingaddress = new ShippingAddress { Firstname = "Ann", Lastname = "Lee" },
				Totals = new Totals { Producttotal = "1.50", Orderoptionstotal = "0", Shippingtotal = "0.00", Taxtotal = "0.00", Totalprice = "1.50" },
				Specialinstructions = "glossy",
			};
			// Leaving out the image gives the "No images" rejection.
			if (withImage)
				order.Images.Add(new Image("1", new Uri("http://127.0.0.1/images/a.jpg")) { Filename = "a.jpg", Size = "2160000", Height = "1800", Width = "1200" });
			var item = new Item("1", 3) { Price = "0.50", Totalprice = "1.50" };
			item.ItemTemplate.Id = "4x6";
			item.ItemTemplate.Bounds = "0.0,0.0,6,4";
			item.ItemTemplate.Nodes.Add(new Node { Id = "1", NodeCrop = NodeCrop.Uncropped, NodeInput = NodeInput.Image, Bounds = "0.0,0.0,6,4", Rotation = "0", NodeImage = { Id = "1", Crop = "0,0,1,1,0" } });
			order.Items.Add(item);
			order.Options.Add(new Option("normal", "Normal turnaround") { Price = "1.00", Quantity = "1" });
			return order;
		}

		private string Send(Order order, out string err)
		{
			var path = Path.Combine(_folder, order.OrderNo + ".xml");
			// Savexml both writes the file and returns the XML, and the next line checks the two
			// match.
			var xml = RoesBridge.Savexml(order, path, new Dictionary<string, string> { { "comment", "glossy" } });
			Assert.Equal(xml, File.ReadAllText(path));
			// Running the request on a task lets Wait put a time limit on a server that never
			// replies.
			var post = Task.Run(() => new MyWebRequest(_server.Url, "POST", xml, "application/octet-stream").GetResponse());
			Assert.True(post.Wait(TimeSpan.FromSeconds(20)), "no reply from the stand-in server");
			// GetResponse returns "success" or "error" and passes the server's message out through
			// err.
			return RoesBridge.GetResponse(post.Result, out err);
		}

		[Fact]
		public void AnOrderWithImagesAndItemsIsTaken()
		{
			Assert.Equal("success", Send(NewOrder(), out var err));
			Assert.Null(err);
		}

		[Theory]
		[InlineData("test", false, "No images")]
		[InlineData("wrong", true, "Unknown ORB id or password")]
		public void ARejectedOrderGivesTheServersMessage(string orbPwd, bool withImage, string message)
		{
			// The server's rejection reason arrives in err.
			Assert.Equal("error", Send(NewOrder(orbPwd, withImage), out var err));
			Assert.Equal(message, err);
		}

		[Fact]
		public void AReplyThatIsNotXmlIsAnError()
		{
			// A reply that does not parse as XML is an error, and the raw text is kept in err.
			Assert.Equal("error", RoesBridge.GetResponse("<html>502 Bad Gateway", out var err));
			Assert.Contains("502 Bad Gateway", err);
		}
	}
}
