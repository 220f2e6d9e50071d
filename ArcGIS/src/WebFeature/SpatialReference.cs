/*
 * A spatial reference given as two integer well-known ids, WKID and the latest WKID.
 */
namespace ArcGIS.WebFeature
{
    using Newtonsoft.Json;

    public class SpatialReference
    {
        public int LatestWkid { get; set; }

        public int WKID { get; set; }
    }
}
