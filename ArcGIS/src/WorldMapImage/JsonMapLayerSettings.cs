/*
 * Root of the saved map layer settings. The LayerSettings list starts empty, so a document without
 * that key still gives a list.
 */
namespace ArcGIS.WorldMapImage
{
    using Newtonsoft.Json;
    using System.Collections.Generic;

    public class JsonMapLayerSettings
    {
        [JsonProperty("LayerSettings")]
        public List<JsonMapImageDetail> MapDetails { get; set; }

        public JsonMapLayerSettings()
        {
            this.MapDetails = new List<JsonMapImageDetail>();
        }
    }
}
