/*
 * Converts a GDI+ Bitmap into a WPF ImageSource by encoding it as PNG into a memory stream and
 * passing that stream to ImageSourceConverter.
 */
using System;
using System.Drawing;
using System.Windows;
using System.IO;
using System.Drawing.Imaging;
using System.Windows.Interop;
using System.Windows.Media;

namespace Setup
{
    public class ImageHelper
    {
        public static ImageSource GetImageSource(Bitmap bMap)
        {
            try
            {
                MemoryStream ms = new MemoryStream();
                bMap.Save(ms, ImageFormat.Png);
                ImageSourceConverter isc = new ImageSourceConverter();
                return isc.ConvertFrom(ms) as ImageSource;
            }
            catch(Exception e)
            {
                // Any failure is shown in a message box and the caller receives null.
                iMessageBox.Show(e.Message,"Error", iMessageBox.ENUM_MSGBUTTON.Ok);
                return null;
            }
        }
    }
}
