/*
 * Converts a System.Drawing bitmap into the CAD graphics interface's BGRA32 image, and maps CAD
 * transparency percentages to alpha bytes. GetCADBGRA32Image flips the bitmap, caps each pixel's
 * alpha in place, copies the raw rows into unmanaged memory and then flips the bitmap back. The
 * caller's bitmap therefore keeps the capped alpha values afterwards.
 */
namespace ArcGIS.TransientHelper
{
    using Gssoft.Gscad.GraphicsInterface;
    using System;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.Runtime.InteropServices;
    using System.Threading.Tasks;

    public class ImageHelper
    {
        public static unsafe ImageBGRA32 GetCADBGRA32Image(Bitmap bmp, byte bTransparency)
        {
            ImageBGRA32 img;
            // Rotate180FlipX amounts to a vertical flip, so the rows are copied bottom-up; the
            // identical call at the end restores the original orientation.
            bmp.RotateFlip(RotateFlipType.Rotate180FlipX);
            BitmapData bmapData = bmp.LockBits(new Rectangle(0, 0, bmp.Width, bmp.Height), ImageLockMode.ReadWrite, bmp.PixelFormat);
            int bytesPerPixel = Image.GetPixelFormatSize(bmp.PixelFormat) / 8;
            ProcessImageTransparency(bmapData, bytesPerPixel, bTransparency);
            int width = bmp.Width;
            uint height = (uint) bmp.Height;
            // For example, a 100 × 50 image at 32 bits per pixel gives 100 × 50 × 4 = 20000 bytes,
            // copied starting at Scan0.
            long lBufferSize = width * height * bytesPerPixel;
            // This unmanaged buffer is handed to ImageBGRA32 and is not freed in this method.
            IntPtr ptr = Marshal.AllocHGlobal((int) lBufferSize);
            Buffer.MemoryCopy((void*) bmapData.Scan0, (void*) ptr, lBufferSize, lBufferSize);
            img = new ImageBGRA32((uint) width, height, ptr);
            bmp.UnlockBits(bmapData);
            bmp.RotateFlip(RotateFlipType.Rotate180FlipX);
            return img;
        }

        private static unsafe void ProcessImageTransparency(BitmapData bmapData, int bytesPerPixel, byte transparency)
        {
            int length = bmapData.Height;
            int widthInBytes = bmapData.Width * bytesPerPixel;
            byte* ptrFirstPixel = (byte*) bmapData.Scan0;
            // Rows are processed in parallel and start Stride bytes apart; within a row only the
            // first Width × bytesPerPixel bytes are visited.
            Parallel.For(0, length, delegate (int y) {
                byte* numPtr = ptrFirstPixel + (y * bmapData.Stride);
                int index = 0;
                while (index < widthInBytes)
                {
                    // Byte offset 3 of each pixel is taken as alpha. Alpha is lowered to the
                    // transparency byte but never raised: with 128, a pixel at 255 becomes 128
                    // while one at 40 stays 40.
                    int alpha = numPtr[index + 3];
                    if (alpha > transparency)
                    {
                        alpha = transparency;
                    }
                    numPtr[index + 3] = (byte) alpha;
                    index += bytesPerPixel;
                }
            });
        }

        public static byte CadTransparencyToImageTransparency(int transparency)
        {
            if (transparency < 0)
            {
                transparency = 50;
            }
            if (transparency > 100)
            {
                transparency = 50;
            }
            // Input outside 0–100 falls back to 50. For example, 0 gives 255, 50 gives
            // Convert.ToByte(127.5) = 128, and 100 gives 0.
            byte alpha = Convert.ToByte((100 - transparency) / 100.0 * 255.0);
            if (alpha == 0)
            {
                // A zero alpha would cap every pixel to fully invisible, so 1 is the smallest
                // value returned.
                return 1;
            }
            return alpha;
        }
    }
}
