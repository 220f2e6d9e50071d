/*
 * One geocoding candidate: the address text, its attribute fields, a point location, an extent and
 * a match score.
 */
namespace ArcGIS.WorldMapImage
{
    using CADFramework.Common;
    using Newtonsoft.Json;

    public class LocationInfo
    {
        [JsonProperty("Address")]
        public string Address { get; set; }

        [JsonProperty("Attributes")]
        public Attributes Attributes { get; set; }

        [JsonProperty("Extent")]
        public BoundingBox Extent { get; set; }

        [JsonProperty("Location")]
        public Location Location { get; set; }

        [JsonProperty("Score")]
        public double Score { get; set; }
    }
}
