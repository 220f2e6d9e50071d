/*
 * Draws and erases a map image as a transient graphic through RxUtils, keyed by a GUID string.
 * UpdateImage stores the file path, corner, size and alpha taken from the bounding box. It passes
 * them, together with the viewport number and first-draw flag, in one call.
 */
namespace ArcGIS.TransientHelper
{
    using CADFramework.Common;
    using Gssoft.Gscad.GraphicsInterface;
    using Gssoft.Gscad.Geometry;
    using RxManaged;
    using System;

    public class TransientImageArea
    {
        private int Alpha { get; set; }

        private ImageBGRA32 Img32 { get; set; }

        private string ImagePath { get; set; }

        private double ImageHeight { get; set; }

        private double ImageWidth { get; set; }

        private Point3d InsertPosition { get; set; }

        public void EraseImage(string guid)
        {
            RxUtils.GsEraseTransientImage(guid);
        }

        public void UpdateImage(string szGuid, string szImagePath, int iVpNum, byte alpha, BoundingBox bBox, bool bFirstDraw)
        {
            this.ImagePath = szImagePath;
            // The insertion point is the box's lower-left corner at z = 0.
            this.InsertPosition = new Point3d(bBox.XMin, bBox.YMin, 0.0);
            this.ImageWidth = bBox.Width;
            this.ImageHeight = bBox.Height;
            this.Alpha = alpha;
            RxUtils.GsDrawTransientImage(szGuid, this.ImagePath, this.InsertPosition, this.ImageWidth, this.ImageHeight, this.Alpha, iVpNum, bFirstDraw);
        }
    }
}
