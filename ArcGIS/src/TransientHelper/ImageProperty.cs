/*
 * Collects the string parameters of a map image export request: the bounding box and its spatial
 * reference, output size, image reference, format and transparency. The ImageType member names
 * supply the Format value through ToString.
 */
namespace ArcGIS.TransientHelper
{
    public class ImageProperty
    {
        public string BBox { get; set; }

        public string BBoxSR { get; set; }

        public string Format { get; set; }

        public string ImageSR { get; set; }

        public string MapDomain { get; set; }

        public string Size { get; set; }

        public bool Transparent { get; set; }

        public enum ImageType
        {
            PNG32,
            PNG24,
            PNG,
            JPG,
            DIB,
            TIFF,
            EMF,
            PS,
            PDF,
            GIF,
            SVG,
            SVGZ,
            BMP
        }
    }
}
