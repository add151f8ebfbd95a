/*
 * Contract for loading display images, with optional decode size, cancellation and an ImageEnum
 * result.
 */
using System.Threading;
using System.Windows.Media.Imaging;

namespace ImageInterfaces.ColorConvert {
	public interface IViewImage {
		BitmapImage GetViewImage(string filenamefull, int? decodeSize, CancellationToken token, out ImageEnum error);
		BitmapSource GetViewImageInstant(string name);
	}
}
