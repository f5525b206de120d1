using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using XPreview.ResourceManagement;
using Xunit;

namespace XPreview.Tests
{
	public class ManagerTests
	{
		// The sample libraries built from samples/*.rc, copied beside the tests.
		public static readonly string Billboard = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "billboard.dll");
		public static readonly string Partial = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "partial.dll");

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

			// No Graphics draws into an indexed format, so an 8-bit source is scaled into 32 bits.
			Bitmap indexed = new Bitmap(4, 3, PixelFormat.Format8bppIndexed);
			ColorPalette palette = indexed.Palette;
			palette.Entries[0] = Color.FromArgb(200, 40, 10);
			indexed.Palette = palette;
			result = Manager.ResizeBitmap(indexed, 64, 48);
			Assert.Equal(new Size(64, 48), result.Size);
			Assert.Equal(Color.FromArgb(200, 40, 10).ToArgb(), result.GetPixel(32, 24).ToArgb());
		}

		[Fact]
		public void GetResourceStringReadsTheStringTable()
		{
			Assert.Equal("Collecting |information", Manager.GetResourceString(Billboard, 23));
			Assert.Equal("Setup is copying files |and getting everything ready.\nThis may take |a while.", Manager.GetResourceString(Billboard, 28));
			// 2 shares a block with 3 and is left empty there; no block holds 999.
			Assert.Null(Manager.GetResourceString(Billboard, 2));
			Assert.Null(Manager.GetResourceString(Billboard, 999));
			Assert.Null(Manager.GetResourceString(Billboard + ".missing", 23));
		}

		[Fact]
		public void GetResourceBitmapDecodesTheBitmap()
		{
			Bitmap done = Manager.GetResourceBitmap(Billboard, 104);
			Assert.Equal(new Size(13, 13), done.Size);
			Assert.Equal(Color.FromArgb(40, 200, 60).ToArgb(), done.GetPixel(6, 6).ToArgb());
			// An 8-bit bitmap with a two-colour table: a dot on the background.
			Bitmap dot = Manager.GetResourceBitmap(Billboard, 186);
			Assert.Equal(new Size(9, 9), dot.Size);
			Assert.Equal(Color.FromArgb(60, 140, 60).ToArgb(), dot.GetPixel(4, 4).ToArgb());
			Assert.Equal(Color.FromArgb(10, 30, 90).ToArgb(), dot.GetPixel(0, 0).ToArgb());
			Assert.Null(Manager.GetResourceBitmap(Partial, 104));
			Assert.Null(Manager.GetResourceBitmap(Billboard + ".missing", 104));
		}

		[Fact]
		public void GetResourceIconReadsTheIconGroup()
		{
			Icon icon = Manager.GetResourceIcon(Billboard, 1);
			Assert.Equal(new Size(16, 16), icon.Size);
			Assert.Equal(Color.FromArgb(220, 30, 30).ToArgb(), icon.ToBitmap().GetPixel(8, 8).ToArgb());
			Assert.Null(Manager.GetResourceIcon(Billboard, 2));
		}
	}
}
