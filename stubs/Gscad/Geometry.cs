// Stand-in for the CAD program's API (Gssoft.Gscad.Geometry, .Colors, .GraphicsInterface): plain value types.
using System;

namespace Gssoft.Gscad.Geometry
{
    [Serializable]
    public struct Point2d
    {
        public Point2d(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; }
        public double Y { get; }
    }

    [Serializable]
    public struct Point3d
    {
        public Point3d(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; }
        public double Y { get; }
        public double Z { get; }
    }

    [Serializable]
    public struct Vector3d
    {
        public Vector3d(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; }
        public double Y { get; }
        public double Z { get; }
    }

    [Serializable]
    public struct CoordinateSystem3d
    {
        public CoordinateSystem3d(Point3d origin, Vector3d xAxis, Vector3d yAxis)
        {
            Origin = origin;
            Xaxis = xAxis;
            Yaxis = yAxis;
        }

        public Point3d Origin { get; }
        public Vector3d Xaxis { get; }
        public Vector3d Yaxis { get; }
    }
}

namespace Gssoft.Gscad.Colors
{
    /// <summary>
    /// What the plug-in sets as a layer's colour; nothing reads it back.
    /// </summary>
    [Serializable]
    public class Color
    {
        public static Color FromRgb(byte red, byte green, byte blue)
        {
            return new Color();
        }
    }
}

namespace Gssoft.Gscad.GraphicsInterface
{
    /// <summary>
    /// Pixels in BGRA order, bottom row first; the buffer belongs to the caller. Nothing draws it.
    /// </summary>
    public class ImageBGRA32
    {
        public ImageBGRA32(uint width, uint height, IntPtr pixels)
        {
        }
    }
}
