// Example: prints the string, bitmap and icon that a resource library holds under each id given.
using System;
using System.Drawing;
using XPreview.ResourceManagement;

namespace XPreview.Examples
{
	public class ResourceDump
	{
		public static int Main(string[] args)
		{
			// A file and at least one id are needed; exit code 2 marks wrong usage.
			if (args.Length < 2)
			{
				Console.Error.WriteLine("usage: ResourceDump.exe <file.dll> <id> [<id> ...]");
				return 2;
			}
			for (int i = 1; i < args.Length; i++)
			{
				// A non-numeric id makes int.Parse throw and ends the run.
				int id = int.Parse(args[i]);
				// Each lookup gives null when the file or that resource is absent, and null is
				// printed as "missing".
				string text = Manager.GetResourceString(args[0], id);
				Bitmap bitmap = Manager.GetResourceBitmap(args[0], id);
				Icon icon = Manager.GetResourceIcon(args[0], id);
				Console.WriteLine("{0}: string {1}; bitmap {2}; icon {3}", id,
					text == null ? "missing" : "\"" + text + "\"",
					bitmap == null ? "missing" : bitmap.Width + "x" + bitmap.Height,
					icon == null ? "missing" : icon.Width + "x" + icon.Height);
			}
			return 0;
		}
	}
}
