/*
 * A map choice for display in WPF, pairing a name and map addresses with a preview image source.
 */
namespace ArcGIS.WorldMapImage
{
    using System.Runtime.CompilerServices;
    using System.Windows.Media;

    public class MapImageSample
    {
        public string AboutMapUrl { get; set; }

        public ImageSource ImgSrc { get; set; }

        public string MapUri { get; set; }

        public string Name { get; set; }
    }
}
