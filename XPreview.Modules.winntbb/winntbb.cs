/*
 * Previews a setup billboard from a resource file. LoadFile reads bitmaps and strings by numeric
 * id through Manager. If any required resource is missing, it turns the missing ids into readable
 * error text and stops. Otherwise it draws one 640x480 screen image with GetScreenBitmap, takes
 * over the host menu item passed in, and starts AnimationTimer, whose ticks animate five small dot
 * boxes over the bottom-right of that image. CloseFile undoes all of this so another file can be
 * loaded.
 */
using System;
using System.IO;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using System.Reflection;
using System.Runtime.InteropServices;
using XPreview.Modules.Interface;
using XPreview.ResourceManagement;

namespace XPreview.Modules.winntbb
{
	/// <summary>
	/// Holds at most one loaded file. LoadFile fills the bitmap and string fields, GetScreenBitmap
	/// and AnimationTimer_Tick read them, and CloseFile empties them again.
	/// </summary>
	public class winntbb : UserControl, IModule
	{
		private System.ComponentModel.IContainer components;
		/// <summary>
		/// Returned by Information. Error.Description also carries the load result: it stays empty
		/// after a successful LoadFile and holds the missing-resource text after a failed one.
		/// </summary>
		private ModuleInformation thisModule;

		/// <summary>
		/// Each bitmap is named after the resource id it was loaded from. bmp185 to bmp188 are the
		/// frames used for the dot strip.
		/// </summary>
		private Bitmap bmp100;
		private Bitmap bmp103;
		private Bitmap bmp104;
		private Bitmap bmp105;
		private Bitmap bmp109;
		private Bitmap bmp185;
		private Bitmap bmp186;
		private Bitmap bmp187;
		private Bitmap bmp188;

		/// <summary>
		/// str3, str14 and str16 are parsed as integer point sizes, and str4, str5 and str19 are
		/// used as font family names. str27 and str28 are optional: LoadFile does not check them,
		/// and GetScreenBitmap draws the right-hand text block only when both are present.
		/// </summary>
		private string str3;
		private string str4;
		private string str5;
		private string str14;
		private string str16;
		private string str19;
		private string str23;
		private string str24;
		private string str25;
		private string str27;
		private string str28;
		private string str63;
		private string str64;

		/// <summary>
		/// Interval is never set, so the timer ticks at the Windows Forms default of 100 ms, and
		/// only after a successful LoadFile.
		/// </summary>
		private System.Windows.Forms.Timer AnimationTimer;
		/// <summary>
		/// The five 9x9 dot boxes sit at x 550, 564, 578, 592 and 606 with y 460, the same spots
		/// where GetScreenBitmap paints static dots. They are added to Controls before
		/// pictureboxScreen, which puts them in front of it.
		/// </summary>
		private System.Windows.Forms.PictureBox pictureboxWorking5;
		private System.Windows.Forms.PictureBox pictureboxWorking4;
		private System.Windows.Forms.PictureBox pictureboxWorking3;
		private System.Windows.Forms.PictureBox pictureboxWorking2;
		private System.Windows.Forms.PictureBox pictureboxWorking1;
		private System.Windows.Forms.PictureBox pictureboxScreen;
		/// <summary>
		/// Runs from 0 to 29. The remainder after dividing by 6 picks the frame, and the quotient
		/// picks which dot shows it.
		/// </summary>
		private int AnimationStep;

		private MenuItem menuModule;
		private MenuItem menuAbout;

		/// <summary>
		/// The timer is created with components, so Dispose releases it. The screen box is 640x480
		/// with a black background until an image is assigned.
		/// </summary>
		private void InitializeComponent()
		{

			this.components = new System.ComponentModel.Container();
			this.AnimationTimer = new System.Windows.Forms.Timer(this.components);
			this.pictureboxWorking5 = new System.Windows.Forms.PictureBox();
			this.pictureboxWorking4 = new System.Windows.Forms.PictureBox();
			this.pictureboxWorking3 = new System.Windows.Forms.PictureBox();
			this.pictureboxWorking2 = new System.Windows.Forms.PictureBox();
			this.pictureboxWorking1 = new System.Windows.Forms.PictureBox();
			this.pictureboxScreen = new System.Windows.Forms.PictureBox();
			this.SuspendLayout();
			// 
			// AnimationTimer
			// 
			this.AnimationTimer.Tick += new System.EventHandler(this.AnimationTimer_Tick);
			// 
			// pictureboxWorking5
			// 
			this.pictureboxWorking5.Location = new System.Drawing.Point(606, 460);
			this.pictureboxWorking5.Name = "pictureboxWorking5";
			this.pictureboxWorking5.Size = new System.Drawing.Size(9, 9);
			this.pictureboxWorking5.TabIndex = 15;
			this.pictureboxWorking5.TabStop = false;
			// 
			// pictureboxWorking4
			// 
			this.pictureboxWorking4.Location = new System.Drawing.Point(592, 460);
			this.pictureboxWorking4.Name = "pictureboxWorking4";
			this.pictureboxWorking4.Size = new System.Drawing.Size(9, 9);
			this.pictureboxWorking4.TabIndex = 14;
			this.pictureboxWorking4.TabStop = false;
			// 
			// pictureboxWorking3
			// 
			this.pictureboxWorking3.Location = new System.Drawing.Point(578, 460);
			this.pictureboxWorking3.Name = "pictureboxWorking3";
			this.pictureboxWorking3.Size = new System.Drawing.Size(9, 9);
			this.pictureboxWorking3.TabIndex = 13;
			this.pictureboxWorking3.TabStop = false;
			// 
			// pictureboxWorking2
			// 
			this.pictureboxWorking2.Location = new System.Drawing.Point(564, 460);
			this.pictureboxWorking2.Name = "pictureboxWorking2";
			this.pictureboxWorking2.Size = new System.Drawing.Size(9, 9);
			this.pictureboxWorking2.TabIndex = 12;
			this.pictureboxWorking2.TabStop = false;
			// 
			// pictureboxWorking1
			// 
			this.pictureboxWorking1.Location = new System.Drawing.Point(550, 460);
			this.pictureboxWorking1.Name = "pictureboxWorking1";
			this.pictureboxWorking1.Size = new System.Drawing.Size(9, 9);
			this.pictureboxWorking1.TabIndex = 11;
			this.pictureboxWorking1.TabStop = false;
			// 
			// pictureboxScreen
			// 
			this.pictureboxScreen.BackColor = System.Drawing.Color.Black;
			this.pictureboxScreen.Location = new System.Drawing.Point(0, 0);
			this.pictureboxScreen.Name = "pictureboxScreen";
			this.pictureboxScreen.Size = new System.Drawing.Size(640, 480);
			this.pictureboxScreen.TabIndex = 16;
			this.pictureboxScreen.TabStop = false;
			// 
			// winntbb
			// 
			this.Controls.Add(this.pictureboxWorking5);
			this.Controls.Add(this.pictureboxWorking4);
			this.Controls.Add(this.pictureboxWorking3);
			this.Controls.Add(this.pictureboxWorking2);
			this.Controls.Add(this.pictureboxWorking1);
			this.Controls.Add(this.pictureboxScreen);
			this.Name = "winntbb";
			this.Size = new System.Drawing.Size(640, 480);
			this.ResumeLayout(false);


		}

		/// <summary>
		/// Each instance gets a fresh Guid and takes its version numbers from the executing
		/// assembly. The single Supports entry declares view-only support. Error.Description starts
		/// as "" so that LoadFile's += appends and its Length test both work on a real string.
		/// </summary>
		public winntbb()
		{
			InitializeComponent();
			
			thisModule.Guid = Guid.NewGuid();
			thisModule.Name = "winntbb";
			thisModule.Description = "Windows Setup BillBrd DLL Module";
			thisModule.Version.Major = Assembly.GetExecutingAssembly().GetName().Version.Major;
			thisModule.Version.Minor = Assembly.GetExecutingAssembly().GetName().Version.Minor;
			thisModule.Version.Build = Assembly.GetExecutingAssembly().GetName().Version.Build;
			thisModule.Author = "Pat Example";
			thisModule.Configurable = false;
			thisModule.Supports = new SupportInformation[1];
			thisModule.Supports[0].Assembly.InternalName = "winntbb";
			thisModule.Supports[0].Assembly.FileVersion = null;
			thisModule.Supports[0].Viewing = true;
			thisModule.Supports[0].Editing = false;
			thisModule.Size.Width = 640;
			thisModule.Size.Height = 480;
			thisModule.File.Filename = "";
			thisModule.File.Status.Loaded = false;
			thisModule.File.Status.Changed = false;
			thisModule.Error.Description = "";
		}

		/// <summary>
		/// components owns only the timer. The loaded bitmaps are disposed by CloseFile, not here.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if(disposing && components != null)
				components.Dispose();

			base.Dispose(disposing);
		}

		/// <summary>
		/// Builds the text from thisModule, so it shows the name, description and assembly version
		/// set in the constructor.
		/// </summary>
		private void menuAbout_Click(object sender, EventArgs e)
		{
			MessageBox.Show(this,
				thisModule.Name + ".xpm\r\n" +
				thisModule.Description + "\r\nVersion " + thisModule.Version.Major + "." + thisModule.Version.Minor + " Build " + thisModule.Version.Build + "\r\n\r\nWritten by " + thisModule.Author + "\r\n",
				Application.ProductName,
				MessageBoxButtons.OK,
				MessageBoxIcon.Asterisk);
		}

		#region IModule Implementation

		public ModuleInformation Information
		{
			get
			{
				return thisModule;
			}
		}


		/// <summary>
		/// parentMenu is the host's menu item that this module fills and shows on success. Nothing
		/// is drawn, added to the menu or started unless every checked resource loaded.
		/// </summary>
		public void LoadFile(string Filename, ref MenuItem parentMenu)
		{
			// Load Resources ! //
			bmp100 = Manager.GetResourceBitmap(Filename, 100);
			// The background is scaled to 640x480 right away, so GetScreenBitmap can draw it
			// unscaled and copy its pixel format.
			bmp103 = Manager.GetResourceBitmap(Filename, 103);
			if (bmp103 != null) bmp103 = Manager.ResizeBitmap(bmp103, 640, 480);
			bmp104 = Manager.GetResourceBitmap(Filename, 104);
			bmp105 = Manager.GetResourceBitmap(Filename, 105);
			bmp109 = Manager.GetResourceBitmap(Filename, 109);
			bmp185 = Manager.GetResourceBitmap(Filename, 185);
			bmp186 = Manager.GetResourceBitmap(Filename, 186);
			bmp187 = Manager.GetResourceBitmap(Filename, 187);
			bmp188 = Manager.GetResourceBitmap(Filename, 188);
			str3 = Manager.GetResourceString(Filename, 3);
			str4 = Manager.GetResourceString(Filename, 4);
			str5 = Manager.GetResourceString(Filename, 5);
			str14 = Manager.GetResourceString(Filename, 14);
			str16 = Manager.GetResourceString(Filename, 16);
			str19 = Manager.GetResourceString(Filename, 19);
			str23 = Manager.GetResourceString(Filename, 23);
			str24 = Manager.GetResourceString(Filename, 24);
			str25 = Manager.GetResourceString(Filename, 25);
			str27 = Manager.GetResourceString(Filename, 27);
			str28 = Manager.GetResourceString(Filename, 28);
			str63 = Manager.GetResourceString(Filename, 63);
			str64 = Manager.GetResourceString(Filename, 64);

			// Verify Errors ! //
			if (bmp103 == null) thisModule.Error.Description += "|BS|103|BE|";
			// Along with the 103 check above, each missing required resource appends one marker
			// token. bmp100, str27 and str28 are not checked because GetScreenBitmap tests them
			// itself.
			if (bmp104 == null) thisModule.Error.Description += "|BS|104|BE|";
			if (bmp105 == null) thisModule.Error.Description += "|BS|105|BE|";
			if (bmp109 == null) thisModule.Error.Description += "|BS|109|BE|";
			if (bmp185 == null) thisModule.Error.Description += "|BS|185|BE|";
			if (bmp186 == null) thisModule.Error.Description += "|BS|186|BE|";
			if (bmp187 == null) thisModule.Error.Description += "|BS|187|BE|";
			if (bmp188 == null) thisModule.Error.Description += "|BS|188|BE|";
			// Strings use SS/SE markers instead of BS/BE so the rewriting below can list bitmap
			// ids and string ids separately.
			if (str3 == null) thisModule.Error.Description += "|SS|3|SE|";
			if (str4 == null) thisModule.Error.Description += "|SS|4|SE|";
			if (str5 == null) thisModule.Error.Description += "|SS|5|SE|";
			if (str14 == null) thisModule.Error.Description += "|SS|14|SE|";
			if (str16 == null) thisModule.Error.Description += "|SS|16|SE|";
			if (str19 == null) thisModule.Error.Description += "|SS|19|SE|";
			if (str23 == null) thisModule.Error.Description += "|SS|23|SE|";
			if (str24 == null) thisModule.Error.Description += "|SS|24|SE|";
			if (str25 == null) thisModule.Error.Description += "|SS|25|SE|";
			if (str63 == null) thisModule.Error.Description += "|SS|63|SE|";
			if (str64 == null) thisModule.Error.Description += "|SS|64|SE|";

			// Any token means the load failed. The early return leaves Loaded false and the timer
			// off. A single missing bitmap, "|BS|109|BE|", matches neither join and becomes
			// "Bitmap(s) 109 are missing.\n".
			if (thisModule.Error.Description.Length > 0)
			{
				// The replacements must run in this order. Given
				// "|BS|104|BE||BS|105|BE||SS|3|SE|", this line first splits the bitmap group from
				// the string group. The next line then gives "|BS|104, 105|BE|\n|SS|3|SE|". The final
				// text is "Bitmap(s) 104, 105 are missing.\n\nString(s) 3 are missing.\n". If the
				// markers were expanded before the joins, the neighbouring ids would not merge
				// into one list.
				thisModule.Error.Description = thisModule.Error.Description.Replace("|BE||SS|", "|BE|\n|SS|");
				thisModule.Error.Description = thisModule.Error.Description.Replace("|BE||BS|", ", ");
				thisModule.Error.Description = thisModule.Error.Description.Replace("|BS|", "Bitmap(s) ");
				thisModule.Error.Description = thisModule.Error.Description.Replace("|BE|", " are missing.\n");
				thisModule.Error.Description = thisModule.Error.Description.Replace("|SE||SS|", ", ");
				thisModule.Error.Description = thisModule.Error.Description.Replace("|SS|", "String(s) ");
				thisModule.Error.Description = thisModule.Error.Description.Replace("|SE|", " are missing.\n");
				// Bitmaps that did load stay referenced until CloseFile disposes them.
				return;
			}
			
			// Generate Screen Bitmap //
			Image oldScreen = pictureboxScreen.Image;
			// The old image is detached before it is disposed, so the picture box never holds a
			// disposed image when a second file is loaded.
			pictureboxScreen.Image = GetScreenBitmap();
			if (oldScreen != null) oldScreen.Dispose();

			// Update Menu //
			menuModule = parentMenu;
			// A new About item is created on every successful load. CloseFile clears the parent's
			// items so they do not pile up.
			menuAbout = new MenuItem();
			menuAbout.Text = "&About...";
			menuAbout.Click += new System.EventHandler(this.menuAbout_Click);
			menuAbout.Index = 0;
			menuModule.MenuItems.AddRange(new MenuItem[] {this.menuAbout});
			menuModule.Text = "&Module";
			menuModule.Visible = true;

			// Update Module Information //
			thisModule.File.Filename = Filename;
			// Loaded is set only on this success path, after the screen and menu are ready.
			thisModule.File.Status.Loaded = true;

			// Enable Timer //
			AnimationTimer.Enabled = true;
		}
		

		/// <summary>
		/// Does nothing, which matches Editing = false in Supports.
		/// </summary>
		public void SaveFile()
		{
			return;
		}
		

		/// <summary>
		/// Does nothing, for the same reason as SaveFile.
		/// </summary>
		public void SaveFileAs(string Filename)
		{
			return;
		}


		/// <summary>
		/// Works after a failed load as well as a successful one: every bitmap and menuModule is
		/// null-checked before use.
		/// </summary>
		public void CloseFile()
		{
			// Disable Timer
			AnimationTimer.Enabled = false;
			// Resetting the step makes the next load start the animation at the first dot with the
			// first frame.
			AnimationStep = 0;

			// Clear Resources
			foreach (Bitmap loaded in new Bitmap[] {bmp100, bmp103, bmp104, bmp105, bmp109, bmp185, bmp186, bmp187, bmp188})
				if (loaded != null) loaded.Dispose();
			bmp100 = null;
			bmp103 = null;
			bmp104 = null;
			bmp105 = null;
			bmp109 = null;
			bmp185 = null;
			bmp186 = null;
			bmp187 = null;
			bmp188 = null;
			str3 = null;
			str4 = null;
			str5 = null;
			str14 = null;
			str16 = null;
			str19 = null;
			str23 = null;
			str24 = null;
			str25 = null;
			str27 = null;
			str28 = null;
			str63 = null;
			str64 = null;

			// Clear Menus
			if (menuModule != null)
			{
				menuModule.MenuItems.Clear();
				menuModule.Text = "";
				menuModule.Visible = false;
			}
			menuAbout = null;
			// Until these lines the dot boxes still point at the bitmaps disposed above. Clearing
			// them stops the boxes from painting disposed images.
			pictureboxWorking1.Image = null;
			pictureboxWorking2.Image = null;
			pictureboxWorking3.Image = null;
			pictureboxWorking4.Image = null;
			pictureboxWorking5.Image = null;

			// Update Module Information
			thisModule.File.Filename = "";
			thisModule.File.Status.Changed = false;
			thisModule.File.Status.Loaded = false;
			// Reset to "" so the next LoadFile appends to an empty string.
			thisModule.Error.Description = "";
		}

		#endregion

		#region Bitmap Functions

		/// <summary>
		/// Measures each string wrapped at maxWidth (height 0 means unlimited) and returns the
		/// tallest height. With no strings it returns 0.
		/// </summary>
		private float HighestString(Graphics outGraphics, Font displayFont, int maxWidth, StringFormat displayFormat, params string[] inputStrings)
		{
			float highest = 0;
			foreach(string tempString in inputStrings)
			{
				SizeF tempSize = outGraphics.MeasureString(tempString, displayFont, new SizeF(maxWidth, 0), displayFormat);
				if (tempSize.Height > highest) highest = tempSize.Height;
			}
			return highest;
		}

		/// <summary>
		/// Re-wraps text so that lines break only at '|' marks or newlines. The pieces are joined
		/// with no separator, so '|' is a break point that adds no space. Lines in the result are
		/// separated by "\n".
		/// </summary>
		private string ProcessString(string inputString, Graphics outGraphics, Font displayFont, int maxWidth, StringFormat displayFormat)
		{
			// Format the String //
			inputString = inputString.Replace("\n", "|\n|");
			// Collapses the doubled bar created when a '|' already sat next to a newline. For
			// example, "A|\nB" becomes "A||\n|B", then "A|\n|B", which splits into "A", "\n", "B".
			inputString = inputString.Replace("||", "|");
			string[] splittedArgument = inputString.Split('|');
			ArrayList processedStrings = new ArrayList();
			string processedString = "";
			string oldString = "";
			int charFitted, lineFilled;
			for (int i = 0; i < splittedArgument.Length; i++)
			{
				if (splittedArgument[i] == "\n")
				{
					processedStrings.Add(processedString);
					oldString = "";
					processedString = "";
				}
				else
				{
					oldString = processedString;
					processedString += splittedArgument[i];
				}
				// Measures against maxWidth - 10, leaving 10 px of slack against the width the
				// text is later drawn in.
				outGraphics.MeasureString(processedString, displayFont, new SizeF(maxWidth - 10, 0), displayFormat, out charFitted, out lineFilled);
				// When adding a piece makes the text wrap, the line as it stood before that piece
				// is emitted and the piece starts the next line. For "Aa|Bb" where "AaBb" is too
				// wide, the lines become "Aa" and "Bb". A single piece wider than the limit is
				// kept whole because oldString is empty.
				if (lineFilled > 1 && oldString.Length > 0)
				{
					processedStrings.Add(oldString);
					oldString = "";
					processedString = splittedArgument[i];
				}
			}
			// A trailing empty piece is not added, so "A\n" comes back as "A" without the final
			// line break.
			if (processedString.Length > 0) processedStrings.Add(processedString);
			string[] tablestrings = new String[processedStrings.Count];
			processedStrings.CopyTo(tablestrings);
			return string.Join("\n", tablestrings);
		}

		/// <summary>
		/// Relies on LoadFile's checks for the required bitmaps and strings. The caller owns the
		/// returned bitmap. pictureboxScreen holds it until it is replaced.
		/// </summary>
		private Bitmap GetScreenBitmap()
		{
			Bitmap outBitmap = new Bitmap(640, 480, bmp103.PixelFormat);
			Graphics outGraphics = Graphics.FromImage(outBitmap);
			outGraphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.None;
			outGraphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
			outGraphics.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
			outGraphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;
			outGraphics.DrawImage(bmp103, new Rectangle(0, 0, 640, 480));
			if (bmp100 != null) outGraphics.DrawImage(bmp100, new Point(12, 2));
			// Convert.ToInt32 throws FormatException if str3 is not an integer. The same applies
			// to str14 and str16 below.
			Font fontTopDialog = new Font(str4, System.Convert.ToInt32(str3), FontStyle.Regular, GraphicsUnit.Point);
			StringFormat stringFormat = new StringFormat(0);

			// Left column layout: the icon sits at DialogX and its text starts 7 px past the
			// icon's width, using the rest of the 127 px column. For an icon 16 px wide, DialogX2
			// = 26 + 7 + 16 = 49 and DialogWidth2 = 26 + 127 - 49 = 104.
			float DialogX = 26f;
			float DialogY = 62f;
			float DialogWidth = 127f;
			float DialogX2 = DialogX + 7 + bmp104.Width;
			float DialogWidth2 = DialogX + DialogWidth - DialogX2;

			string displayString1 = ProcessString(str23, outGraphics, new Font(fontTopDialog, FontStyle.Bold), (int)DialogWidth2, stringFormat);
			string displayString2 = ProcessString(str24, outGraphics, new Font(fontTopDialog, FontStyle.Bold), (int)DialogWidth2, stringFormat);
			string displayString3 = ProcessString(str25, outGraphics, new Font(fontTopDialog, FontStyle.Bold), (int)DialogWidth2, stringFormat);
			string displayString4 = ProcessString(str63, outGraphics, fontTopDialog, (int)DialogWidth2, stringFormat);
			string displayString5 = ProcessString(str64, outGraphics, fontTopDialog, (int)DialogWidth2, stringFormat);

			// The row pitch is the tallest of the five wrapped texts plus one extra line height of
			// the font. Rows are drawn at DialogY + k × pitch for k from 0 to 4, and the progress
			// text starts at k = 5.
			float DialogLineHeight = HighestString(outGraphics, fontTopDialog, (int)DialogWidth2, stringFormat, displayString1, displayString2, displayString3, displayString4, displayString5) + fontTopDialog.GetHeight(outGraphics);

			// Fixed text, not read from the resource file.
			string DialogProgressString = "Setup will complete in approximately:";
			string DialogProgressString2 = "     39 minutes";


			float DialogX3 = 213f;
			float DialogY3 = 59f;
			float DialogWidth3 = 360f;

			Font DialogFont3 = new Font(str5, System.Convert.ToInt32(str14), FontStyle.Regular, GraphicsUnit.Point);
			Font DialogFont4 = new Font(str19, System.Convert.ToInt32(str16), FontStyle.Regular, GraphicsUnit.Point);

			outGraphics.DrawImage(bmp104, new PointF(DialogX, DialogY));
			// Rows 1 to 3 use the bmp104 icon with bold white text. Row 4 uses bmp109 with bold
			// dark-orange text, and row 5 uses bmp105 with regular white text.
			outGraphics.DrawString(displayString1, new Font(fontTopDialog, FontStyle.Bold), Brushes.White, new RectangleF(new PointF(DialogX2, DialogY), new SizeF(DialogWidth2, DialogLineHeight)), stringFormat);
			outGraphics.DrawImage(bmp104, new PointF(DialogX, DialogY + DialogLineHeight));
			outGraphics.DrawString(displayString2, new Font(fontTopDialog, FontStyle.Bold), Brushes.White, new RectangleF(new PointF(DialogX2, DialogY + DialogLineHeight), new SizeF(DialogWidth2, DialogLineHeight)), stringFormat);
			outGraphics.DrawImage(bmp104, new PointF(DialogX, DialogY + DialogLineHeight * 2));
			outGraphics.DrawString(displayString3, new Font(fontTopDialog, FontStyle.Bold), Brushes.White, new RectangleF(new PointF(DialogX2, DialogY + DialogLineHeight * 2), new SizeF(DialogWidth2, DialogLineHeight)), stringFormat);
			outGraphics.DrawImage(bmp109, new PointF(DialogX, DialogY + DialogLineHeight * 3));
			outGraphics.DrawString(displayString4, new Font(fontTopDialog, FontStyle.Bold), Brushes.DarkOrange, new RectangleF(new PointF(DialogX2, DialogY + DialogLineHeight * 3), new SizeF(DialogWidth2, DialogLineHeight)), stringFormat);
			outGraphics.DrawImage(bmp105, new PointF(DialogX, DialogY + DialogLineHeight * 4));
			outGraphics.DrawString(displayString5, fontTopDialog, Brushes.White, new RectangleF(new PointF(DialogX2, DialogY + DialogLineHeight * 4), new SizeF(DialogWidth2, DialogLineHeight)), stringFormat);

			// The progress text spans the full DialogWidth from DialogX instead of starting beside
			// the icons. Its second line is placed below the first by the measured height of the
			// first.
			SizeF sizeDialogProgressString = outGraphics.MeasureString(DialogProgressString, new Font(fontTopDialog, FontStyle.Bold), (int)DialogWidth, stringFormat);
			outGraphics.DrawString(DialogProgressString, new Font(fontTopDialog, FontStyle.Bold), Brushes.White, new RectangleF(new PointF(DialogX, DialogY + DialogLineHeight * 5), new SizeF(DialogWidth, sizeDialogProgressString.Height)), stringFormat);
			SizeF sizeDialogProgressString2 = outGraphics.MeasureString(DialogProgressString2, new Font(fontTopDialog, FontStyle.Bold), (int)DialogWidth, stringFormat);
			outGraphics.DrawString(DialogProgressString2, new Font(fontTopDialog, FontStyle.Bold), Brushes.White, new RectangleF(new PointF(DialogX, DialogY + DialogLineHeight * 5 + sizeDialogProgressString.Height), new SizeF(DialogWidth, sizeDialogProgressString2.Height)), stringFormat);

			// Draws the right-hand heading and body only when both optional strings loaded.
			if (str27 != null && str28 != null)
			{
				string DialogString = ProcessString(str27, outGraphics, new Font(DialogFont3, FontStyle.Bold), (int)DialogWidth3, stringFormat);
				string DialogString2 = ProcessString(str28, outGraphics, DialogFont4, (int)DialogWidth3, stringFormat);

				SizeF sizeDialog3String = outGraphics.MeasureString(DialogString, DialogFont3, (int)DialogWidth3, stringFormat);
				// The heading is drawn twice, first in black shifted 2 px right and down and then
				// in white on top, which gives it a drop shadow.
				outGraphics.DrawString(DialogString, new Font(DialogFont3, FontStyle.Bold), Brushes.Black, new RectangleF(new PointF(DialogX3 + 2, DialogY3 + 2), new SizeF(DialogWidth3, sizeDialog3String.Height)), stringFormat);
				outGraphics.DrawString(DialogString, new Font(DialogFont3, FontStyle.Bold), Brushes.White, new RectangleF(new PointF(DialogX3, DialogY3), new SizeF(DialogWidth3, sizeDialog3String.Height)), stringFormat);

				// The body starts below the heading's height plus one full DialogFont3 line as a
				// gap.
				float DialogLineHeight4 = sizeDialog3String.Height + DialogFont3.GetHeight(outGraphics);
				SizeF sizeDialog4String = outGraphics.MeasureString(DialogString2, DialogFont4, (int)DialogWidth3, stringFormat);
				outGraphics.DrawString(DialogString2, DialogFont4, Brushes.White, new RectangleF(new PointF(DialogX3, DialogY3 + DialogLineHeight4), new SizeF(DialogWidth3, sizeDialog4String.Height)), stringFormat);
			}

			// Paints the resting dots into the image at the same positions as the dot boxes, so
			// the strip is already visible under them.
			outGraphics.DrawImage(bmp185, new PointF(550f, 460f));
			outGraphics.DrawImage(bmp185, new PointF(564f, 460f));
			outGraphics.DrawImage(bmp185, new PointF(578f, 460f));
			outGraphics.DrawImage(bmp188, new PointF(592f, 460f));
			outGraphics.DrawImage(bmp185, new PointF(606f, 460f));

			// outGraphics is disposed before returning, which releases the drawing surface on the
			// bitmap the caller will display.
			stringFormat.Dispose();
			fontTopDialog.Dispose();
			DialogFont3.Dispose();
			DialogFont4.Dispose();
			outGraphics.Dispose();

			return outBitmap;
		}
		#endregion

		#region Animation Timer Functions

		/// <summary>
		/// Each tick sets all five dot boxes. For example, at step 15, 15 % 6 = 3 selects bmp188
		/// and 15 / 6 = 2 selects the third box, while the other four show bmp185.
		/// </summary>
		private void AnimationTimer_Tick(object sender, System.EventArgs e)
		{
			Bitmap currentBitmap = null;
			// The frames play 185, 186, 187, 188 and back through 187 and 186, so each dot
			// brightens and fades before the next one starts.
			switch (AnimationStep % 6)
			{
				case 0 : currentBitmap = bmp185; break;
				case 1 : currentBitmap = bmp186; break;
				case 2 : currentBitmap = bmp187; break;
				case 3 : currentBitmap = bmp188; break;
				case 4 : currentBitmap = bmp187; break;
				case 5 : currentBitmap = bmp186; break;
			}
			// The quotient, 0 to 4, selects which of the five dots is animated. The others show
			// the resting bmp185.
			switch (AnimationStep / 6)
			{
				case 0 :
					pictureboxWorking1.Image = currentBitmap;
					pictureboxWorking2.Image = bmp185;
					pictureboxWorking3.Image = bmp185;
					pictureboxWorking4.Image = bmp185;
					pictureboxWorking5.Image = bmp185;
					break;
				case 1 :
					pictureboxWorking1.Image = bmp185;
					pictureboxWorking2.Image = currentBitmap;
					pictureboxWorking3.Image = bmp185;
					pictureboxWorking4.Image = bmp185;
					pictureboxWorking5.Image = bmp185;
					break;
				case 2 :
					pictureboxWorking1.Image = bmp185;
					pictureboxWorking2.Image = bmp185;
					pictureboxWorking3.Image = currentBitmap;
					pictureboxWorking4.Image = bmp185;
					pictureboxWorking5.Image = bmp185;
					break;
				case 3 :
					pictureboxWorking1.Image = bmp185;
					pictureboxWorking2.Image = bmp185;
					pictureboxWorking3.Image = bmp185;
					pictureboxWorking4.Image = currentBitmap;
					pictureboxWorking5.Image = bmp185;
					break;
				case 4 :
					pictureboxWorking1.Image = bmp185;
					pictureboxWorking2.Image = bmp185;
					pictureboxWorking3.Image = bmp185;
					pictureboxWorking4.Image = bmp185;
					pictureboxWorking5.Image = currentBitmap;
					break;
			}
			// Wrapping at 30 keeps the quotient within 0 to 4. Past that, the second switch would
			// match no case and the dots would stop changing.
			AnimationStep++;
			if (AnimationStep == 30) AnimationStep = 0;
		}
		#endregion
	}
}
