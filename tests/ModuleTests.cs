using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using XPreview.Modules.Interface;
using XPreview.Modules.winntbb;
using Xunit;

namespace XPreview.Tests
{
	/// <summary>
	/// The module as the host joins it: a shown window, a hidden menu item handed to LoadFile, and
	/// CloseFile before each LoadFile.
	/// </summary>
	public class ModuleTests : IDisposable
	{
		private static readonly List<Exception> thrown = new List<Exception>();
		// The centre colours of the dot bitmaps 185 to 188 in the sample library.
		private static readonly int[] frames = { Color.FromArgb(40, 80, 40).ToArgb(), Color.FromArgb(60, 140, 60).ToArgb(),
			Color.FromArgb(90, 200, 90).ToArgb(), Color.FromArgb(140, 255, 140).ToArgb() };

		static ModuleTests()
		{
			Application.ThreadException += delegate(object sender, ThreadExceptionEventArgs e) { thrown.Add(e.Exception); };
		}

		private readonly winntbb control = new winntbb();
		private readonly IModule module;
		private readonly Form host = new Form();
		private MenuItem menu = new MenuItem();

		public ModuleTests()
		{
			module = control;
			menu.Visible = false;
			host.Menu = new MainMenu(new MenuItem[] { new MenuItem("&File"), menu });
			host.Controls.Add(control);
			host.Show();
			thrown.Clear();
		}

		public void Dispose()
		{
			module.CloseFile();
			host.Dispose();
		}

		private void Open(string path)
		{
			module.CloseFile();
			module.LoadFile(path, ref menu);
		}

		/// <summary>
		/// The frame on each of the five dots (0 to 3 for bitmaps 185 to 188), or null while the
		/// timer has not ticked.
		/// </summary>
		private int[] Dots()
		{
			int[] dots = new int[5];
			for (int i = 0; i < 5; i++)
			{
				Bitmap image = (Bitmap)((PictureBox)control.Controls["pictureboxWorking" + (i + 1)]).Image;
				if (image == null) return null;
				dots[i] = Array.IndexOf(frames, image.GetPixel(4, 4).ToArgb());
			}
			return dots;
		}

		/// <summary>Runs the message loop until the dots show what is asked, for 10 seconds at most.</summary>
		private List<int[]> Pump(Func<int[], bool> until)
		{
			List<int[]> seen = new List<int[]>();
			DateTime end = DateTime.Now.AddSeconds(10);
			while (DateTime.Now < end && (seen.Count == 0 || !until(seen[seen.Count - 1])))
			{
				Application.DoEvents();
				Thread.Sleep(5);
				int[] dots = Dots();
				if (dots != null && (seen.Count == 0 || !dots.SequenceEqual(seen[seen.Count - 1]))) seen.Add(dots);
			}
			return seen;
		}

		// The dot that is not at rest, or -1.
		private static int Active(int[] dots)
		{
			return Array.FindIndex(dots, f => f != 0);
		}

		[Fact]
		public void LoadFileShowsTheScreenAndTheModuleMenu()
		{
			Open(ManagerTests.Billboard);

			Assert.Equal("", module.Information.Error.Description);
			Assert.True(module.Information.File.Status.Loaded);
			Assert.Equal(ManagerTests.Billboard, module.Information.File.Filename);
			Bitmap screen = (Bitmap)((PictureBox)control.Controls["pictureboxScreen"]).Image;
			Assert.Equal(new Size(640, 480), screen.Size);
			// The background bitmap, stretched: its dark left column lies under x 160.
			Assert.Equal(Color.FromArgb(10, 30, 90).ToArgb(), screen.GetPixel(80, 440).ToArgb());
			Assert.Equal("&Module", menu.Text);
			Assert.True(menu.Visible);
			Assert.Equal(new[] { "&About..." }, menu.MenuItems.Cast<MenuItem>().Select(m => m.Text));
		}

		[Fact]
		public void TheTimerWalksTheFramesOverTheFiveDots()
		{
			Open(ManagerTests.Billboard);
			List<int[]> seen = Pump(dots => dots[4] == 3);

			Assert.Empty(thrown);
			// One dot at a time leaves rest, from the first to the fifth, and each reaches every frame.
			Assert.All(seen, dots => Assert.True(dots.All(f => f >= 0) && dots.Count(f => f != 0) <= 1));
			List<int> order = seen.Select(Active).Where(d => d >= 0).ToList();
			Assert.Equal(new[] { 0, 1, 2, 3, 4 }, order.Where((d, i) => i == 0 || d != order[i - 1]));
			for (int dot = 0; dot < 5; dot++)
				Assert.Equal(new[] { 1, 2, 3 }, seen.Select(dots => dots[dot]).Where(f => f != 0).Distinct().OrderBy(f => f));
		}

		[Fact]
		public void MissingResourcesAreReportedAndNothingIsLoaded()
		{
			Open(ManagerTests.Partial);

			Assert.Equal("Bitmap(s) 104, 105 are missing.\n\nString(s) 3 are missing.\n", module.Information.Error.Description);
			Assert.False(module.Information.File.Status.Loaded);
			Assert.False(menu.Visible);
			Assert.Empty(menu.MenuItems);
			Assert.Null(((PictureBox)control.Controls["pictureboxScreen"]).Image);

			// A file that does not load lacks every id that is checked.
			Open(ManagerTests.Billboard + ".missing");
			Assert.Equal("Bitmap(s) 103, 104, 105, 109, 185, 186, 187, 188 are missing.\n\n" +
				"String(s) 3, 4, 5, 14, 16, 19, 23, 24, 25, 63, 64 are missing.\n", module.Information.Error.Description);
			Assert.False(module.Information.File.Status.Loaded);
		}

		[Fact]
		public void CloseFileResetsAndTheNextLoadStartsAtTheFirstDot()
		{
			Open(ManagerTests.Billboard);
			Pump(dots => Active(dots) == 2);
			module.CloseFile();

			Assert.Empty(menu.MenuItems);
			Assert.False(menu.Visible);
			Assert.False(module.Information.File.Status.Loaded);
			Assert.Equal("", module.Information.File.Filename);

			module.LoadFile(ManagerTests.Billboard, ref menu);
			List<int[]> seen = Pump(dots => Active(dots) >= 0);
			Assert.Empty(thrown);
			Assert.True(module.Information.File.Status.Loaded);
			Assert.Equal(0, Active(seen[seen.Count - 1]));
		}

		[Fact]
		public void InformationDescribesAViewOnlyModule()
		{
			ModuleInformation info = module.Information;
			Version version = typeof(winntbb).Assembly.GetName().Version;

			Assert.Equal("winntbb", info.Name);
			Assert.Equal("Windows Setup BillBrd DLL Module", info.Description);
			Assert.Equal(new[] { version.Major, version.Minor, version.Build }, new[] { info.Version.Major, info.Version.Minor, info.Version.Build });
			Assert.Equal("Pat Example", info.Author);
			Assert.Equal("winntbb", info.Supports[0].Assembly.InternalName);
			Assert.True(info.Supports[0].Viewing);
			Assert.False(info.Supports[0].Editing);
			Assert.Equal(640, info.Size.Width);
			Assert.Equal(480, info.Size.Height);
		}
	}
}
