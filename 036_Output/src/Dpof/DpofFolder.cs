/*
 * Holds the folder layout of one order. Setting OrderFolder derives the misc folder and the image
 * folder beneath it.
 */
using System.IO;

namespace Output.Dpof
{
	public class DpofFolder
	{
		private readonly string _miscFolder;
		private string _orderFolder;

		public DpofFolder(string miscFolder, string imageFolder)
		{
			_miscFolder = miscFolder;
			ImageRelativeFolder = imageFolder;
		}

		public string OrderFolder
		{
			get => _orderFolder;
			set
			{
				_orderFolder = value;
				MiscFolder = Path.Combine(_orderFolder, _miscFolder);
				// With no relative image folder name, images go straight into the order folder.
				if (string.IsNullOrWhiteSpace(ImageRelativeFolder))
				{
					ImageFolder = OrderFolder;
				}
				else
				{
					ImageFolder = Path.Combine(OrderFolder, ImageRelativeFolder);
				}
			}
		}

		public string MiscFolder { get; private set; }
		public string ImageFolder { get; private set; }
		public string ImageRelativeFolder { get; private set; }
	}
}
