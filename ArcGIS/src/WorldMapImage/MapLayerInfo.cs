/*
 * JSON model of a map service's description: capabilities as one string, the full extent in the
 * shared BoundingBox type, and a layer list. Each layer entry carries its id, parent id, child
 * ids, scale range, geometry type and default visibility.
 */
namespace ArcGIS.WorldMapImage
{
    using CADFramework.Common;
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;

    public class MapLayerInfo
    {
        [JsonProperty("Capabilities")]
        public string Capabilities { get; set; }

        [JsonProperty("FullExtent")]
        public BoundingBox FullExtent { get; set; }

        [JsonProperty("Layers")]
        public List<MapLayerDetail> MapLayerList { get; set; }

        public class MapLayerDetail
        {
            [JsonProperty("DefaultVisibility")]
            public bool DefaultVisibility { get; set; }

            [JsonProperty("GeometryType")]
            public string GeometryType { get; set; }

            [JsonProperty("ID")]
            public int ID { get; set; }

            [JsonProperty("MaxScale")]
            public int MaxScale { get; set; }

            [JsonProperty("MinScale")]
            public int MinScale { get; set; }

            [JsonProperty("Name")]
            public string Name { get; set; }

            [JsonProperty("ParentLayerId")]
            public int ParentLayerId { get; set; }

            /// <summary>
            /// A string array here, whereas FeatureLayerLayerInfo.Layer reads a field of this name
            /// as one string.
            /// </summary>
            [JsonProperty("SubLayerIds")]
            public string[] SubLayerIds { get; set; }

            [JsonProperty("Type")]
            public string Type { get; set; }
        }
    }
}
