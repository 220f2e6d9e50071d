/*
 * Shared Windows and WPF utilities: Win32 and GDI declarations for window rectangles and device
 * contexts, loading of embedded resources and XAML language dictionaries, conversion of GDI+
 * bitmaps to WPF image sources, and cropping a drawing region out of a screen-sized bitmap.
 * CutPicture relies on CadHelper to turn a drawing bounding box into a pixel size and a screen
 * position, so its result depends on the viewport that is current when it is called.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml;

namespace ArcGIS.Common
{
    public class CommonHelper
    {
        //Internal structure
        public struct RECT
        {
            /// <summary>
            /// The native calls fill these four ints in declaration order, so the field order must
            /// not change.
            /// </summary>
            public int left;
            public int top;
            public int Width;
            public int Height;
        }

        //The APIs from difference dll
        [DllImport("user32.dll", EntryPoint = "GetDesktopWindow")]
        public static extern IntPtr GetDesktopWindow();
        [DllImport("user32.dll", EntryPoint = "GetClientRect")]
        public static extern bool GetClientRect(IntPtr hWnd, out RECT rect);
        [DllImport("user32.dll", EntryPoint = "GetWindowRect")]
        public static extern bool GetWindowRect(IntPtr hWnd, out RECT rect);

        [DllImport("user32", EntryPoint = "GetWindowDC")]
        public static extern IntPtr GetWindowDC(IntPtr hwnd);
        [DllImport("gdi32.dll", EntryPoint = "CreateCompatibleBitmap")]
        public static extern IntPtr CreateCompatibleBitmap(IntPtr hdc, int nWidth, int nHeight);
        [DllImport("gdi32.dll", EntryPoint = "CreateCompatibleDC")]
        public static extern IntPtr CreateCompatibleDC(IntPtr hwnd);
        [DllImport("gdi32.dll", EntryPoint = "SelectObject")]
        public static extern IntPtr SelectObject(IntPtr hdc, IntPtr hgdiobj);
        [DllImport("gdi32.dll", EntryPoint = "BitBlt")]
        public static extern int BitBlt(IntPtr hdcDest, int nXDest, int nYDest, int nWidth, int
            nHeight, IntPtr hdcSrc, int nXSrc, int nYSrc, int dwRop);
        [DllImport("gdi32.dll", EntryPoint = "DeleteDC")]
        public static extern int DeleteDC(IntPtr hdc);
        [DllImport("user32.dll", EntryPoint = "ReleaseDC")]
        public static extern int ReleaseDC(IntPtr hwnd, IntPtr hdc);
        [DllImport("gdi32.dll", EntryPoint = "DeleteObject")]
        public static extern bool DeleteObject(IntPtr hObject);

        //The codes for DesktopBitBlt or WindowBitBlt
        public static readonly int SRCCOPY = 0x00CC0020;

        /// <summary>
        /// Reads a resource embedded in this assembly by its full manifest name. A missing name or
        /// a thrown error gives null, so callers must check for it.
        /// </summary>
        public static Stream OpenResourceStream(string resourceName)
        {
            Assembly assembly = Assembly.GetExecutingAssembly();
            try
            {
                return assembly.GetManifestResourceStream(resourceName);
            }
            catch
            {
                return null;
            }
        }


        /// <summary>
        /// Parses a XAML file into a ResourceDictionary. Returns null when the file is missing,
        /// when its root is not a ResourceDictionary, or when it holds no entries, so callers get a
        /// single null check for all three cases.
        /// </summary>
        public static System.Windows.ResourceDictionary GetLanguageResource(string resourcePath)
        {
            if (!System.IO.File.Exists(resourcePath))
            {
                return null;
            }
            XmlTextReader xmlTextReader = new XmlTextReader(resourcePath);
            // External references in the file are not resolved while it is read.
            xmlTextReader.XmlResolver = null;
            XmlReaderSettings settings = new XmlReaderSettings();
            System.Windows.ResourceDictionary resource = XamlReader.Load(XmlReader.Create(xmlTextReader, settings)) as System.Windows.ResourceDictionary;
            // Errors from XamlReader.Load are not caught here and reach the caller.
            xmlTextReader.Close();
            if (resource == null)
            {
                return null;
            }
            if (resource.Count <= 0)
            {
                return null;
            }
            return resource;
        }


        public static System.Windows.Media.ImageSource BitmapToImageSource(System.Drawing.Bitmap bitmap)
        {
            IntPtr hBitmap = IntPtr.Zero;
            try
            {
                // Any conversion failure returns null instead of throwing. The source holds its
                // own copy, so the GDI bitmap is deleted afterwards.
                hBitmap = bitmap.GetHbitmap();
                return Imaging.CreateBitmapSourceFromHBitmap(hBitmap,
                    IntPtr.Zero,
                    System.Windows.Int32Rect.Empty,
                    BitmapSizeOptions.FromEmptyOptions());
            }
            catch (Exception) { }
            finally
            {
                DeleteObject(hBitmap);
            }
            return null;
        }

        //The function used to cut the image
        public static bool CutPicture(System.Drawing.Bitmap bMapOrigin, CADFramework.Common.BoundingBox bBox, out System.Drawing.Bitmap bMapRst)
        {
            // Crops from bMapOrigin the region that the box covers. bMapOrigin must use the same
            // screen pixel space as the CAD projection. The pixel size comes from
            // GetImgPropFromBounding and the top-left corner from ConvertPointToScreen. The copy
            // is trimmed by small fixed pixel amounts, and any exception, such as a box too small
            // to leave a positive size, returns false.
            bMapRst = null;
            try
            {
                //Get the width & height in cad screen
                int[] iImgSize = CadHelper.GetImgPropFromBounding(bBox);

                //Get the left up point of in cad screen.
                int[] iImgPos = CadHelper.ConvertPointToScreen(bBox.Pt3dLB.X, bBox.Pt3dLB.Y + bBox.Height);

                bMapRst = new System.Drawing.Bitmap(iImgSize[0] - 2, iImgSize[1] - 3);
                var g = System.Drawing.Graphics.FromImage(bMapRst);
                g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;//设置高质量插值法
                g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                g.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.Default;
                // Source and destination rectangles have the same size, so pixels are copied one
                // to one and the quality settings only matter if the sizes ever differ.
                g.DrawImage(bMapOrigin, new System.Drawing.Rectangle(0, 0, iImgSize[0] - 2, iImgSize[1] - 3), new
                System.Drawing.Rectangle(iImgPos[0] + 2, iImgPos[1] + 2, iImgSize[0] - 2, iImgSize[1] - 3), System.Drawing.GraphicsUnit.Pixel);
                g.Dispose();
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }
    }
}
