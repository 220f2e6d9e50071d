/*
 * One node of a recursive sub-layer tree, with a name, a service id and a visibility flag. The
 * constructor starts each node's child list empty.
 */
namespace ArcGIS.WorldMapImage
{
    using Newtonsoft.Json;
    using System.Collections.Generic;

    public class JsonSubLayers
    {
        [JsonProperty("Name")]
        public string Name { get; set; }

        [JsonProperty("ServiceId")]
        public int ServiceId { get; set; }

        [JsonProperty("SubLayers")]
        public List<JsonSubLayers> SubLayers { get; set; }

        [JsonProperty("Visible")]
        public bool Visible { get; set; }

        public JsonSubLayers()
        {
            this.SubLayers = new List<JsonSubLayers>();
        }
    }
}
