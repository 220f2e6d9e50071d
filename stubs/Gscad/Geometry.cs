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
    [Serializable]
    public class Color
    {
        public byte Red { get; private set; }
        public byte Green { get; private set; }
        public byte Blue { get; private set; }

        public static Color FromRgb(byte red, byte green, byte blue)
        {
            return new Color { Red = red, Green = green, Blue = blue };
        }
    }
}

namespace Gssoft.Gscad.GraphicsInterface
{
    /// <summary>
    /// Pixels in BGRA order, bottom row first; the buffer belongs to the caller.
    /// </summary>
    public class ImageBGRA32
    {
        public ImageBGRA32(uint width, uint height, IntPtr pixels)
        {
            Width = width;
            Height = height;
            Pixels = pixels;
        }

        public uint Width { get; }
        public uint Height { get; }
        public IntPtr Pixels { get; }
    }
}
