using System;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using De.DorraRo;

namespace De.Lantavo.Client.Common
{
	#region LantavoDotNetScanManager class

	/// <summary>
	/// Turns raw preview scan lines into a frozen WPF bitmap exposed through ImageSource.
	/// </summary>
	public class LantavoDotNetScanManager : LantavoScanManager<BitmapSource>
	{
		#region ScanManager methods
		/// <summary>
		/// Create image source from image data.
		/// </summary>
		/// <param name="imageData">Image data.</param>
		/// <param name="imageHeight">Image height.</param>
		/// <param name="currentPreviewInfo"></param>
		protected override void CreateImageSource(byte[] imageData, uint imageHeight, LantavoPreviewInfoResponse currentPreviewInfo)
		{
			if (currentPreviewInfo == null)
			{
				throw new ArgumentNullException("currentPreviewInfo");
			}

			// A height of zero means no rows arrived; ImageSource then keeps its previous value.
			if (imageHeight > 0)
			{
				// Set the pixel format
				var pixelFormat = PixelFormats.Rgb24;
				// Any colour model other than GrayScale keeps Rgb24. The stride is taken from
				// BytesPerRow, which must be at least SamplesPerRow times bytes per pixel, e.g.
				// 100 Rgb24 samples need at least 300. Convert.ToInt32 throws OverflowException
				// for values beyond int range.
				switch (currentPreviewInfo.ColorModel)
				{
					case LantavoColorModel.GrayScale:
						pixelFormat = PixelFormats.Gray8;
						break;
					case LantavoColorModel.Rgb:
						pixelFormat = PixelFormats.Rgb24;
						break;
				}
				// Initialize BitmapSoruce
				var tmpBitmap = BitmapSource.Create(Convert.ToInt32(currentPreviewInfo.SamplesPerRow),
				                                    Convert.ToInt32(imageHeight),
				                                    Convert.ToInt32(currentPreviewInfo.DpiX),
				                                    Convert.ToInt32(currentPreviewInfo.DpiY),
				                                    pixelFormat,
				                                    null,
				                                    imageData,
				                                    Convert.ToInt32(currentPreviewInfo.BytesPerRow));
				// Freezing makes the bitmap immutable, so it can be used on a thread other than
				// the one that built it, such as the UI thread. Mono's WindowsBase does not implement
				// freezing (no WPF thread runs there).
				if (!LantavoNewTools.IsMono())
				{
					tmpBitmap.Freeze();
				}
				ImageSource = tmpBitmap;
			}
			else
			{
				LantavoTracer.TraceInfo("No image data available");
			}
		}
		#endregion
	}
	#endregion
}
