using System.Windows;
using ColorConvert;
using Xunit;

namespace Tests
{
	public class ColorConvertTests
	{
		// ImageProcessor cannot load under Mono (its interface has WPF-typed members), so only the
		// ImageHelpers statics are run here.
		[Fact]
		public void LargeImagesAreDecodedAtAWidthThatKeepsThemUnderTheCap()
		{
			// 6000x4000 against 6,000,000 pixels: width / sqrt(24/6)
			Assert.Equal(3000, ImageHelpers.CalcWidthLength(6000000, 6000, 4000));
			Assert.Equal(0, ImageHelpers.CalcWidthLength(6000000, 3000, 2000));
			// The product size does not change the decode width.
			Assert.Equal(3000, ImageHelpers.CalcWidthLength(6000000, 6000, 4000, new Size(4, 6)));
		}

		[Fact]
		public void ProductPixelsAreInchesTimesDpi()
		{
			Assert.Equal(new Size(1800, 1200), ImageHelpers.GetProductPixels(new Size(6, 4), 300));
		}

		[Fact]
		public void CropBoxHasTheProductAspectAndIsCentredOnTheOverflowingSide()
		{
			var product = new Size(1800, 1200);

			// Taller than the product (4:3 against 3:2): the height overflows.
			var (rect, rotated) = ImageHelpers.GetImageSize(new Size(4000, 3000), product);
			Assert.Equal(new Int32Rect(0, 75, 1800, 1200), rect);
			Assert.False(rotated);

			// Wider than the product (2:1): the width overflows.
			(rect, rotated) = ImageHelpers.GetImageSize(new Size(6000, 3000), product);
			Assert.Equal(new Int32Rect(300, 0, 1800, 1200), rect);
			Assert.False(rotated);

			// A portrait image is turned to the landscape product first.
			(rect, rotated) = ImageHelpers.GetImageSize(new Size(3000, 4000), product);
			Assert.Equal(new Int32Rect(0, 75, 1800, 1200), rect);
			Assert.True(rotated);
		}
	}
}
