// Example host: the part of the host program that the winntbb module needs, and no more.
using System;
using System.Drawing;
using System.Windows.Forms;
using XPreview.Modules.Interface;

namespace XPreview.Examples
{
	public class Host : Form
	{
		/// <summary>
		/// The winntbb module is held as an IModule but is also a Control, cast below to place it
		/// in the form.
		/// </summary>
		private IModule module = new XPreview.Modules.winntbb.winntbb();
		private MenuItem moduleMenu = new MenuItem();

		public Host()
		{
			Text = "XPreview";
			// The module names, fills and shows this item on a successful load.
			moduleMenu.Visible = false;
			Menu = new MainMenu(new MenuItem[] {
				new MenuItem("&File", new MenuItem[] {
					new MenuItem("&Open...", delegate { OpenWithDialog(); }),
					new MenuItem("&Close", delegate { CloseModule(); }) }),
				moduleMenu });
			// Added once and reused for every file; it stays hidden until a load succeeds.
			Control view = (Control)module;
			view.Visible = false;
			Controls.Add(view);
			// The window takes the module's reported size before any file is loaded.
			ClientSize = new Size(module.Information.Size.Width, module.Information.Size.Height);
		}

		public void Open(string path)
		{
			// CloseFile is the only place that resets Error.Description.
			module.CloseFile();
			// Passed by ref, so whatever item the module leaves in moduleMenu is the one later
			// loads work on.
			module.LoadFile(path, ref moduleMenu);
			Control view = (Control)module;
			// Hidden first, so a failed load never leaves the previous file's view on screen.
			view.Visible = false;
			// An empty description means the load succeeded.
			if (module.Information.Error.Description.Length > 0)
			{
				MessageBox.Show(this, module.Information.Error.Description, Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return;
			}
			view.Size = new Size(module.Information.Size.Width, module.Information.Size.Height);
			view.Visible = true;
		}

		private void OpenWithDialog()
		{
			using (OpenFileDialog dialog = new OpenFileDialog())
			{
				dialog.Filter = "Resource libraries (*.dll)|*.dll|All files (*.*)|*.*";
				if (dialog.ShowDialog(this) == DialogResult.OK)
					Open(dialog.FileName);
			}
		}

		private void CloseModule()
		{
			module.CloseFile();
			((Control)module).Visible = false;
		}

		[STAThread]
		public static void Main(string[] args)
		{
			Application.EnableVisualStyles();
			Host host = new Host();
			if (args.Length > 0)
				host.Shown += delegate { host.Open(args[0]); };
			Application.Run(host);
		}
	}
}
