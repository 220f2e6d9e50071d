// Replacement for the CADFramework library's bounding box: read from service JSON (xmin, ymin, xmax, ymax)
// and from XML (XMin, YMin, XMax, YMax).
using Gssoft.Gscad.Geometry;
using Newtonsoft.Json;

namespace CADFramework.Common
{
    public class BoundingBox
    {
        /// <summary>
        /// An unset box: IsInvalid until its corners are given.
        /// </summary>
        public BoundingBox() : this(double.NaN, double.NaN, double.NaN, double.NaN)
        {
        }

        public BoundingBox(double dXMin, double dYMin, double dXMax, double dYMax)
        {
            XMin = dXMin;
            YMin = dYMin;
            XMax = dXMax;
            YMax = dYMax;
        }

        public double XMin { get; set; }
        public double YMin { get; set; }
        public double XMax { get; set; }
        public double YMax { get; set; }

        [JsonIgnore]
        public double Width => XMax - XMin;
        [JsonIgnore]
        public double Height => YMax - YMin;
        [JsonIgnore]
        public Point2d Center => new Point2d((XMin + XMax) / 2, (YMin + YMax) / 2);
        [JsonIgnore]
        public Point3d Pt3dLB => new Point3d(XMin, YMin, 0);
        [JsonIgnore]
        public Point3d Pt3dRT => new Point3d(XMax, YMax, 0);

        /// <summary>
        /// True for an unset box and for one whose corners are swapped.
        /// </summary>
        [JsonIgnore]
        public bool IsInvalid => !(XMin <= XMax && YMin <= YMax);
    }
}
