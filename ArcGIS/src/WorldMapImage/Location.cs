/*
 * A point location read from JSON as X and Y coordinates.
 */
namespace ArcGIS.WorldMapImage
{
    using Newtonsoft.Json;

    public class Location
    {
        [JsonProperty("X")]
        public double X { get; set; }

        [JsonProperty("Y")]
        public double Y { get; set; }
    }
}
