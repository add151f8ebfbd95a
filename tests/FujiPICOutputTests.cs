/*
 * Exercises OutputPic, which gathers one entry per WriteImageData call and writes them under an
 * [ORDER] header when WriteOutput is given a path. WriteOutput returns an (ok, message) tuple. The
 * second constructor argument decides whether the customer lines are written, and the third
 * decides whether "Optimize=y" is written.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using BackPrint2;
using FujiPICOutput;
using Xunit;

namespace Tests
{
	public class FujiPICOutputTests
	{
		private static string[] Lines(string file) => Regex.Split(File.ReadAllText(file).TrimEnd('\r', '\n'), "\r?\n");

		/// <summary>
		/// Both tests share these inputs, so any difference in output comes from the constructor
		/// flags alone.
		/// </summary>
		private static BackprintInputs Inputs() => new BackprintInputs { Ordernumber = "1001", Customername = "Smith", Address = "1 Road", Phone = "555", Email = "s@x.org" };

		[Fact]
		public void WriteOutputWritesTheOrderAndEachImage()
		{
			var file = Path.Combine(Path.GetTempPath(), "pic" + Guid.NewGuid().ToString("N") + ".txt");
			try
			{
				// With both flags true, the customer fields, "Source=Ralreno" and "Optimize=y" all
				// appear.
				var pic = new OutputPic(Inputs(), true, true, null);
				pic.WriteImageData("IMG_1", "P4x6", 2);
				pic.WriteImageData("IMG_2", "P5x7", 1);

				// Success is reported as true with an empty message.
				Assert.Equal((true, ""), pic.WriteOutput(file));
				// Each image is a [NEG] block then a [UNIT] block, and two blank lines separate
				// one image from the next.
				Assert.Equal(new[]
				{
					"[ORDER]", "OrderId=1001", "CustomerName=Smith", "Address=1 Road", "Phone=555", "Email=s@x.org", "Source=Ralreno",
					"Rush=0", "TypeIn=Any", "",
					"[NEG]", "NegNumber=IMG_1", "Retouch=0", "Orient=0", "Crop=", "Optimize=y", "",
					"[UNIT]", "Code=P4x6", "Qty=2", "Color=C", "", "",
					"[NEG]", "NegNumber=IMG_2", "Retouch=0", "Orient=0", "Crop=", "Optimize=y", "",
					"[UNIT]", "Code=P5x7", "Qty=1", "Color=C"
				}, Lines(file));
			}
			finally
			{
				File.Delete(file);
			}
		}

		[Fact]
		public void WithoutCustomerDataOrOptimiseThoseLinesAreLeftOut()
		{
			var file = Path.Combine(Path.GetTempPath(), "pic" + Guid.NewGuid().ToString("N") + ".txt");
			try
			{
				// A null second argument drops the customer lines and the Source line, and false
				// drops the Optimize line.
				var pic = new OutputPic(Inputs(), null, false, null);
				pic.WriteImageData("IMG_1", "P4x6", 2);

				Assert.True(pic.WriteOutput(file).ok);
				Assert.Equal(new[]
				{
					"[ORDER]", "OrderId=1001", "Rush=0", "TypeIn=Any", "",
					"[NEG]", "NegNumber=IMG_1", "Retouch=0", "Orient=0", "Crop=", "",
					"[UNIT]", "Code=P4x6", "Qty=2", "Color=C"
				}, Lines(file));
			}
			finally
			{
				File.Delete(file);
			}
		}
	}
}
