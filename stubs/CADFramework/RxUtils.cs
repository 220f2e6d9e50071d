// Replacement for the RxManaged library: transient images and the project area drawn over the active
// document's view. Plain: the CAD stand-in keeps what is drawn, by guid, and renders nothing.
using CADFramework;
using Gssoft.Gscad.DatabaseServices;
using Gssoft.Gscad.Geometry;
using Application = Gssoft.Gscad.ApplicationServices.Core.Application;

namespace RxManaged
{
    public class TransientImage
    {
        public string ImagePath { get; set; }
        public Point3d LowerLeft { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public int Alpha { get; set; }
        public int ViewportNumber { get; set; }
    }

    public static class RxUtils
    {
        /// <summary>
        /// The key the project area is kept under; there is one a document.
        /// </summary>
        public const string ProjectAreaKey = "ProjectArea";

        /// <summary>
        /// Draws the image, or moves the one drawn under the guid.
        /// </summary>
        public static void GsDrawTransientImage(string szGuid, string szImagePath, Point3d lowerLeft, double dWidth,
            double dHeight, int iAlpha, int iViewportNumber, bool bFirstDraw)
        {
            Application.DocumentManager.MdiActiveDocument.Transients[szGuid] = new TransientImage
            {
                ImagePath = szImagePath,
                LowerLeft = lowerLeft,
                Width = dWidth,
                Height = dHeight,
                Alpha = iAlpha,
                ViewportNumber = iViewportNumber
            };
            Cad.Editor.UpdateScreen();
        }

        public static void GsEraseTransientImage(string szGuid)
        {
            Application.DocumentManager.MdiActiveDocument.Transients.Remove(szGuid);
            Cad.Editor.UpdateScreen();
        }

        /// <summary>
        /// Replaces the project area drawn before.
        /// </summary>
        public static void GsDrawProjectArea(Point3d lowerLeft, Point3d upperRight)
        {
            Application.DocumentManager.MdiActiveDocument.Transients[ProjectAreaKey] = new Extents3d(lowerLeft, upperRight);
            Cad.Editor.UpdateScreen();
        }
    }
}
