using System.Drawing;
using System.Drawing.Imaging;
using XPreview.ResourceManagement;
using Xunit;

namespace XPreview.Tests
{
	public class ManagerTests
	{
		[Fact]
		public void ResizeBitmapStretchesToTheAskedSizeInTheSourceFormat()
		{
			Bitmap source = new Bitmap(4, 3, PixelFormat.Format24bppRgb);
			using (Graphics g = Graphics.FromImage(source))
				g.Clear(Color.FromArgb(200, 40, 10));

			Bitmap result = Manager.ResizeBitmap(source, 64, 48);

			Assert.Equal(new Size(64, 48), result.Size);
			Assert.Equal(PixelFormat.Format24bppRgb, result.PixelFormat);
			// The smoothing blends the outermost pixels with the transparent surround, so the
			// colour is checked inside that rim.
			for (int y = 8; y < 40; y++)
				for (int x = 8; x < 56; x++)
					Assert.Equal(Color.FromArgb(200, 40, 10).ToArgb(), result.GetPixel(x, y).ToArgb());
		}
	}
}
