using System;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Print3dViewModel
{
	/// <summary>
	/// Loads the images the views show (driver and operation icons).
	/// </summary>
	public static class Images
	{
		/// <summary>
		/// Loads an image completely, so that its file is not kept open, and freezes it for use on any thread.
		/// </summary>
		/// <exception cref="System.IO.FileNotFoundException">The image file does not exist.</exception>
		public static ImageSource LoadImage(Uri uri)
		{
			var image = new BitmapImage();
			image.BeginInit();
			image.CacheOption = BitmapCacheOption.OnLoad;
			image.UriSource = uri;
			image.EndInit();
			image.Freeze();
			return image;
		}
	}
}
