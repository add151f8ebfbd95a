/*
 * Plain data holders: an integer width and height pair, and a file name with its pixel dimensions.
 */
namespace ImageInterfaces.ColorConvert {
	public struct Int32Size {
		public int Width { get; set; }
		public int Height { get; set; }
		public Int32Size(int w, int h) { Width = w; Height = h; }
	}
	public class FileData {
		public string Filename;
		public int PixelWidth;
		public int PixelHeight;
		public FileData() {
		}
		public FileData(string filename) {
			Filename = filename;
		}
	}
}
