/*
 * Saved settings for one map image layer, read and written with Newtonsoft.Json. They cover source
 * and portal addresses, extent, visibility, transparency, version and a tree of sub-layers.
 * TileMapDic is skipped by the serializer, so it holds runtime state only and is null after a
 * load.
 */
namespace ArcGIS.WorldMapImage
{
    using ArcGIS.TransientHelper;
    using CADFramework.Common;
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;

    public class JsonMapImageDetail
    {
        [JsonProperty("AboutMapUri")]
        public string AboutMapUri { get; set; }

        [JsonProperty("Dynamic")]
        public bool Dynamic { get; set; }

        [JsonProperty("FullExtent")]
        public BoundingBox FullExtent { get; set; }

        [JsonProperty("IsSupportIdentify")]
        public bool IsSupportIdentify { get; set; }

        [JsonProperty("LayerId")]
        public int LayerId { get; set; }

        [JsonProperty("LayerType")]
        public JsonLayerType LayerType { get; set; }

        [JsonProperty("Name")]
        public string Name { get; set; }

        /// <summary>
        /// Holds TileMap objects by int key; each TileMap keeps its own transient image.
        /// </summary>
        [JsonIgnore]
        public Dictionary<int, TileMap> TileMapDic { get; set; }

        [JsonProperty("PortalItemId")]
        public string PortalItemId { get; set; }

        [JsonProperty("PortalUri")]
        public string PortalUri { get; set; }

        [JsonProperty("SourceUri")]
        public string SourceUri { get; set; }

        [JsonProperty("SubLayers")]
        public List<JsonSubLayers> SubLayers { get; set; }

        [JsonProperty("Transparency")]
        public int Transparency { get; set; }

        [JsonProperty("Version")]
        public int Version { get; set; }

        [JsonProperty("Visible")]
        public bool Visible { get; set; }

        /// <summary>
        /// SubLayers starts as an empty list, so JSON without a SubLayers key still yields a
        /// non-null list.
        /// </summary>
        public JsonMapImageDetail()
        {
            this.SubLayers = new List<JsonSubLayers>();
        }
    }
}
