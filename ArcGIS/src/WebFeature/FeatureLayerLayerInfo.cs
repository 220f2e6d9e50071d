/*
 * JSON model of a feature service's description: full extent, layer list and spatial reference.
 * The FullExtent key is read into the shared BoundingBox type, so the nested FullExtent class is
 * not the one that property uses.
 */
namespace ArcGIS.WebFeature
{
    using CADFramework.Common;
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;

    public class FeatureLayerLayerInfo
    {
        [JsonProperty("FullExtent")]
        public BoundingBox FeatureFullExtent { get; set; }

        [JsonProperty("Layers")]
        public List<Layer> LayerList { get; set; }

        [JsonProperty("SpatialReference")]
        public SpatialReference SpatialReference { get; set; }

        public class FullExtent
        {
            public double XMax { get; set; }

            public double XMin { get; set; }

            public double YMax { get; set; }

            public double YMin { get; set; }

            public SpatialReference SpatialReference { get; set; }
        }

        public class Layer
        {
            public bool DefaultVisibility { get; set; }

            public string GeometryType { get; set; }

            public int Id { get; set; }

            public int MaxScale { get; set; }

            public int MinScale { get; set; }

            public string Name { get; set; }

            public int ParentLayerId { get; set; }

            /// <summary>
            /// Held as a single string here, whereas MapLayerInfo.MapLayerDetail reads a field of
            /// the same name as a string array.
            /// </summary>
            public string SubLayerIds { get; set; }

            public string Type { get; set; }
        }
    }
}
