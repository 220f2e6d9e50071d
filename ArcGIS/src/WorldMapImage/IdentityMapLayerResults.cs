/*
 * JSON model of an identify response. Each entry in the results list gives the layer id and name,
 * the display field and its value, with the attributes kept untyped.
 */
namespace ArcGIS.WorldMapImage
{
    using Newtonsoft.Json;
    using System.Collections.Generic;

    public class IdentityMapLayerResults
    {
        [JsonProperty("results")]
        public List<IdentifyDetails> Results { get; set; }

        public class IdentifyDetails
        {
            /// <summary>
            /// Left as object so the attribute keys can vary from layer to layer without a fixed
            /// class.
            /// </summary>
            [JsonProperty("attributes")]
            public object Attributes { get; set; }

            [JsonProperty("displayFieldName")]
            public string DisplayFieldName { get; set; }

            [JsonProperty("layerId")]
            public int LayerId { get; set; }

            [JsonProperty("layerName")]
            public string LayerName { get; set; }

            [JsonProperty("value")]
            public string Value { get; set; }
        }
    }
}
