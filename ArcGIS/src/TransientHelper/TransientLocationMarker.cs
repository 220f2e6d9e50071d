namespace ArcGIS.TransientHelper
{
    using ArcGIS.Common;
    using CADFramework;
    using Gssoft.Gscad.Geometry;
    using RxManaged;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.IO;

    /// <summary>
    /// A found address marked at its point by a transient image, drawn and erased through RxUtils
    /// under MarkerGUID.
    /// </summary>
    public class TransientLocationMarker
    {
        /// <summary>
        /// Side of the marker in drawing units, a twentieth of the 600 by 600 box that
        /// LocationServiceControl zooms to.
        /// </summary>
        private const double MarkerSize = 30.0;

        public TransientLocationMarker(string szAddress, double dX, double dY)
        {
            this.Address = szAddress;
            this.X = dX;
            this.Y = dY;
        }

        public string Address { get; private set; }

        public string MarkerGUID { get; set; }

        public double X { get; private set; }

        public double Y { get; private set; }

        /// <summary>
        /// The marker is centred on the point, in the current viewport.
        /// </summary>
        public void DrawLocationMarker()
        {
            RxUtils.GsDrawTransientImage(this.MarkerGUID, GetMarkerImagePath(),
                new Point3d(this.X - MarkerSize / 2, this.Y - MarkerSize / 2, 0.0), MarkerSize, MarkerSize,
                255, Cad.Editor.CurrentViewportNumber(), true);
        }

        public void EraseLocationMarker()
        {
            RxUtils.GsEraseTransientImage(this.MarkerGUID);
        }

        /// <summary>
        /// A red dot, written once into the session's temp image folder.
        /// </summary>
        private static string GetMarkerImagePath()
        {
            string szPath = $"{ArcGISCommand.ImageDirectoryTempPath}\\LocationMarker.png";
            if (!File.Exists(szPath))
            {
                using (Bitmap bmp = new Bitmap(32, 32))
                using (Graphics g = Graphics.FromImage(bmp))
                {
                    g.FillEllipse(Brushes.Red, 4, 4, 24, 24);
                    bmp.Save(szPath, ImageFormat.Png);
                }
            }
            return szPath;
        }
    }
}
