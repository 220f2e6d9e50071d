/*
 * A layer type given as a display name paired with an integer value.
 */
namespace ArcGIS.WorldMapImage
{
    using Newtonsoft.Json;

    public class JsonLayerType
    {
        [JsonProperty("DisplayName")]
        public string DisplayName { get; set; }

        [JsonProperty("Value")]
        public int Value { get; set; }
    }
}
