/*
 * Data record for one image in an order: file name, print quantity, two backprint text lines and
 * the source image path.
 */
namespace Output.Dpof
{
	public class DpofImage
	{
		public string Filename;
		public int Quantity;
		public string BackprintLine1;
		public string BackprintLine2;
		public string OrigImage;

		public DpofImage(string filename, int quantity, string backprintLine1, string backprintLine2
			, string origImage)
		{
			Filename = filename;
			Quantity = quantity;
			BackprintLine1 = backprintLine1;
			BackprintLine2 = backprintLine2;
			OrigImage = origImage;
		}
	}
}
