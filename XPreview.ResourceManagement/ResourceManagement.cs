// Code for retreiving resources from DLLs
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Text;

namespace XPreview.ResourceManagement
{
    public class Manager
    {
        // Static functions
        public static string GetResourceString(string Filename, int ID)
        {
            // LoadLibrary maps the module by path; if it cannot be loaded the method returns null
            // instead of throwing.
            IntPtr hMod = Win32API.Kernel32.LoadLibrary(Filename);
            if (hMod == IntPtr.Zero)
            {
                return null;
            }
            // The buffer holds 512 characters, so LoadString truncates any longer string resource
            // to fit this capacity.
            StringBuilder StrRes = new StringBuilder(512);
            // LoadString returns the number of characters copied, which is 0 when no string has
            // this ID; the ID is cast to uint for the call.
            int StrLen = Win32API.User32.LoadString(hMod, (uint)ID, StrRes, StrRes.Capacity);
            // The module can be freed at this point because the text has already been copied into
            // StrRes.
            Win32API.Kernel32.FreeLibrary(hMod);
            // A missing string and a zero-length string both give 0 here, so both return null.
            if (StrLen > 0)
            {
                return StrRes.ToString();
            }
            return null;
        }

        /// <summary>
        /// Loads a bitmap resource as a DIB section and returns a managed copy; if the copy has no
        /// palette, the bitmap is loaded again through a fixed 16-entry palette.
        /// </summary>
        public static Bitmap GetResourceBitmap(string Filename, int ID)
        {
            IntPtr hMod = Win32API.Kernel32.LoadLibrary(Filename);
            if (hMod == IntPtr.Zero)
            {
                return null;
            }
            // With zero sizes no scaling is requested, and LR_CREATEDIBSECTION asks for a DIB
            // section.
            IntPtr hImg = Win32API.User32.LoadImage(hMod, ID,
                                                    Win32API.User32.IMAGE_BITMAP,
                                                    0, 0,
                                                    Win32API.User32.LR_CREATEDIBSECTION);
            if (hImg == IntPtr.Zero)
            {
                Win32API.Kernel32.FreeLibrary(hMod);
                return null;
            }
            // The bitmap handle is still used after this point; it is deleted at the end of the
            // method.
            Win32API.Kernel32.FreeLibrary(hMod);

            Bitmap HandleBmp = Image.FromHbitmap(hImg);
            // Copying into a new Bitmap makes the result independent of HandleBmp, so HandleBmp
            // can be disposed straight away.
            Bitmap NewBmp = new Bitmap(HandleBmp, HandleBmp.Width, HandleBmp.Height);
            HandleBmp.Dispose();
            ColorPalette Pal = NewBmp.Palette;

            // An empty palette sends the image through a second conversion of the same handle,
            // this time with a GDI palette supplied.
            if (Pal.Entries.Length == 0)
            {
                Win32API.GDI32.LOGPALETTE VGApal;
                VGApal.palVersion = 0x300;
                VGApal.palNumEntries = 16;
                // The table holds 16 four-byte entries in PALETTEENTRY field order, filling the
                // 64-byte array that LOGPALETTE marshals.
                VGApal.palPalEntry = new byte[]
                {
                    0, 0, 0, 0, 0, 0, 0, 0,
                    32, 26, 21, 0, 45, 62, 210, 0,
                    83, 101, 1, 0, 178, 53, 5, 0,
                    70, 70, 70, 0, 137, 146, 0, 0,
                    74, 127, 252, 0, 247, 107, 32, 0,
                    141, 166, 255, 0, 142, 220, 4, 0,
                    243, 188, 27, 0, 188, 188, 188, 0,
                    255, 255, 255, 0, 255, 255, 255, 0
                };

                IntPtr VGAhPal = Win32API.GDI32.CreatePalette(ref VGApal);

                // The first copy is replaced, and disposed below, by a conversion that uses the
                // palette.
                HandleBmp = Image.FromHbitmap(hImg, VGAhPal);
                NewBmp.Dispose();
                NewBmp = new Bitmap(HandleBmp, HandleBmp.Width, HandleBmp.Height);
                HandleBmp.Dispose();
                // The palette handle is released only after the new copy has been made.
                Win32API.GDI32.DeleteObject(VGAhPal);
            }
            // Both paths reach this line, so the DIB handle from LoadImage is deleted once.
            Win32API.GDI32.DeleteObject(hImg);

            return NewBmp;
        }

        /// <summary>
        /// Loads an icon resource by ID and returns a copy that does not depend on the native
        /// handle.
        /// </summary>
        public static Icon GetResourceIcon(string Filename, int ID)
        {
            IntPtr hMod = Win32API.Kernel32.LoadLibrary(Filename);
            if (hMod == IntPtr.Zero)
            {
                return null;
            }
            IntPtr hImg = Win32API.User32.LoadImage(hMod, ID,
                                                    Win32API.User32.IMAGE_ICON,
                                                    0, 0, 0u);
            if (hImg == IntPtr.Zero)
            {
                Win32API.Kernel32.FreeLibrary(hMod);
                return null;
            }
            Win32API.Kernel32.FreeLibrary(hMod);

            // Copying the icon to its own width and height lets DestroyIcon release the native
            // handle below.
            Icon NewIcon = new Icon(Icon.FromHandle(hImg),
                                    Icon.FromHandle(hImg).Width,
                                    Icon.FromHandle(hImg).Height);
            Win32API.User32.DestroyIcon(hImg);

            return NewIcon;
        }

        /// <summary>
        /// Stretches the whole source to exactly NewWidth by NewHeight without keeping the aspect
        /// ratio, so a 32x16 source becomes a 64x64 result; the caller owns both bitmaps.
        /// </summary>
        public static Bitmap ResizeBitmap(Bitmap OriginalBitmap, int NewWidth, int NewHeight)
        {
            // The copy keeps the source pixel format, so a palette-less 32-bit source stays 32-bit
            // after scaling. Graphics cannot draw into an indexed format, so an indexed source is
            // scaled into 32-bit ARGB instead.
            Bitmap NewBitmap = new Bitmap(NewWidth, NewHeight,
                                          (OriginalBitmap.PixelFormat & PixelFormat.Indexed) != 0 ?
                                          PixelFormat.Format32bppArgb : OriginalBitmap.PixelFormat);
            // These quality settings apply only to this Graphics, which is disposed after the
            // single draw.
            Graphics g = Graphics.FromImage(NewBitmap);
            g.CompositingQuality = CompositingQuality.HighQuality;
            g.SmoothingMode = SmoothingMode.HighQuality;
            g.InterpolationMode = InterpolationMode.HighQualityBicubic;
            Rectangle destRect = new Rectangle(0, 0, NewWidth, NewHeight);
            // Drawing into a rectangle that covers the whole target scales the full source image
            // to that size.
            g.DrawImage(OriginalBitmap, destRect);
            g.Dispose();

            return NewBitmap;
        }
    }
}

namespace XPreview.ResourceManagement.Win32API
{
    /// <summary>
    /// P/Invoke declarations; each LoadLibrary call in Manager is matched by a FreeLibrary call on
    /// every path that follows it.
    /// </summary>
    internal class Kernel32
    {
        // Import DLL functions
        [DllImport("kernel32.dll", EntryPoint = "LoadLibrary", SetLastError = true)]
        internal static extern IntPtr LoadLibrary(string lpFileName);

        [DllImport("kernel32.dll", EntryPoint = "FreeLibrary", SetLastError = true)]
        internal static extern bool FreeLibrary(IntPtr hModule);
    }

    internal class User32
    {
        // Constants
        internal const int IMAGE_BITMAP = 0;
        internal const int IMAGE_ICON = 1;
        internal const int LR_CREATEDIBSECTION = 0x00002000;

        // Import DLL functions
        [DllImport("user32.dll", EntryPoint = "LoadString", SetLastError = true)]
        internal static extern int LoadString(IntPtr hInstance, uint uID,
                                              StringBuilder lpBuffer, int nBufferMax);

        /// <summary>
        /// lpszName is declared as int, so the resource is looked up by its integer ID rather than
        /// by a name string.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "LoadImage", SetLastError = true)]
        internal static extern IntPtr LoadImage(IntPtr hinst, int lpszName, uint uType,
                                                int cxDesired, int cyDesired, uint fuLoad);

        [DllImport("user32.dll", EntryPoint = "DestroyIcon", SetLastError = true)]
        internal static extern bool DestroyIcon(IntPtr hIcon);
    }

    internal class GDI32
    {
        // Structures
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        internal struct PALETTEENTRY
        {
            /// <summary>
            /// Four single-byte fields with Pack = 1 give four bytes per entry, which matches the
            /// layout of the raw bytes in LOGPALETTE.
            /// </summary>
            internal byte peRed;
            internal byte peGreen;
            internal byte peBlue;
            internal byte peFlags;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        internal struct LOGPALETTE
        {
            internal short palVersion;
            internal short palNumEntries;
            /// <summary>
            /// SizeConst = 64 covers 16 entries of four bytes each, and the array is marshalled
            /// inline after the two header shorts.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
            internal byte[] palPalEntry;
        }

        // Import DLL functions
        [DllImport("gdi32.dll", EntryPoint = "CreatePalette", SetLastError = true)]
        internal static extern IntPtr CreatePalette(ref LOGPALETTE lplgpl);

        /// <summary>
        /// DeleteObject is used here to free both the palette handle and the bitmap handle.
        /// </summary>
        [DllImport("gdi32.dll", EntryPoint = "DeleteObject", SetLastError = true)]
        internal static extern int DeleteObject(IntPtr hObject);
    }
}
