/*
 * Checks that FrontLineOutput's Output.Print turns a settings tree of batches, orders and images
 * into an order.xml in the target folder. Batch code, customer, image paths, quantities and both
 * backprint lines must all be readable back from it, and a missing folder must make Print return
 * false with a message.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using FrontLineOutput;
using Xunit;

namespace Tests
{
	public class FrontLineOutputTests
	{
		[Fact]
		public void PrintWritesOrderXmlWithEachImage()
		{
			// A new GUID-named folder per run keeps leftovers from an earlier run out of the
			// order.xml that is read back.
			var folder = Path.Combine(Path.GetTempPath(), "frontline" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(folder);
			try
			{
				var settings = new FrontLineOutSettings("1001");
				var batch = new FrontLineOutSettings.Batch { BatchCode = "1001", CustomerId = "Smith" };
				var order = new FrontLineOutSettings.Batch.Order("4x6");
				order.Images.Add(new FrontLineOutSettings.Batch.Order.Image("a&b.jpg", "2", "line 1", ""));
				order.Images.Add(new FrontLineOutSettings.Batch.Order.Image("c.jpg", "1", "", "line 2"));
				batch.Orders.Add(order);
				settings.Batches.Add(batch);

				// Print's message becomes the assertion text, so a failure shows why Print
				// refused.
				Assert.True(new FrontLineOutput.Output().Print(folder, settings, out var msg), msg);

				var root = XDocument.Load(Path.Combine(folder, "order.xml")).Root;
				Assert.Equal("frontline", root.Name.LocalName);
				var batchElement = root.Element("batch");
				Assert.Equal("1001", (string)batchElement.Attribute("code"));
				Assert.Equal("Smith", (string)batchElement.Element("customerID"));
				var images = batchElement.Element("order").Elements("image").ToList();
				Assert.Equal(new[] { "a&b.jpg", "c.jpg" }, images.Select(i => (string)i.Element("path")));
				// Quantity is read as an attribute of each image, while path and backprint lines
				// are child elements.
				Assert.Equal(new[] { "2", "1" }, images.Select(i => (string)i.Attribute("quantity")));
				Assert.Equal("line 1", (string)images[0].Element("backPrint1"));
				Assert.Equal("line 2", (string)images[1].Element("backPrint2"));

				// A missing output folder is a failure with its message, not an exception.
				Assert.False(new FrontLineOutput.Output().Print(Path.Combine(folder, "missing"), settings, out msg));
				Assert.NotEmpty(msg);
			}
			finally
			{
				// The recursive delete runs even after a failed assertion, removing order.xml with
				// the folder.
				Directory.Delete(folder, true);
			}
		}
	}
}
