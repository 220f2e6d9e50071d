/*
 * JSON model of a feature layer's drawing description: renderer, extent, geometry type, M and Z
 * flags, and an untyped Types value. A renderer carries either one simple symbol or a list of
 * unique value entries, each pairing a value and a label with its own symbol.
 */
namespace ArcGIS.WebFeature
{
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;

    public class FeatureLayerDrawingInfo
    {
        [JsonProperty("DrawingInfo")]
        public DrawingInfoClass DrawingInfo { get; set; }

        [JsonProperty("Extent")]
        public ExtentClass Extent { get; set; }

        [JsonProperty("GeometryType")]
        public string GeometryType { get; set; }

        [JsonProperty("hasM")]
        public bool HasM { get; set; }

        [JsonProperty("hasZ")]
        public bool HasZ { get; set; }

        /// <summary>
        /// Kept as object, so whatever JSON shape arrives is stored without a fixed class.
        /// </summary>
        [JsonProperty("Types")]
        public object Types { get; set; }

        public class DrawingInfoClass
        {
            public Renderer Renderer { get; set; }
        }

        public class ExtentClass
        {
            public double XMax { get; set; }

            public double XMin { get; set; }

            public double YMax { get; set; }

            public double YMin { get; set; }

            public SpatialReference SpatialReference { get; set; }
        }

        public class Outline
        {
            public List<int> Color { get; set; }
        }

        public class Renderer
        {
            public string Field1 { get; set; }

            /// <summary>
            /// The JSON key UniqueValueInfos fills UniqueValueInfosList, and the key Symbol fills
            /// SimpleSymbol below.
            /// </summary>
            [JsonProperty("UniqueValueInfos")]
            public List<UniqueValueInfos> UniqueValueInfosList { get; set; }

            [JsonProperty("Symbol")]
            public Symbol SimpleSymbol { get; set; }

            /// <summary>
            /// Kept as a plain string; RenderLayerType lists the two names simple and uniqueValue
            /// as enum members.
            /// </summary>
            public string Type { get; set; }

            public enum RenderLayerType
            {
                simple,
                uniqueValue
            }
        }

        public class Symbol
        {
            public List<int> Color { get; set; }

            public Outline Outline { get; set; }

            public string Style { get; set; }

            public string Type { get; set; }

            public double Width { get; set; }
        }

        public class UniqueValueInfos
        {
            public string Label { get; set; }

            public Symbol Symbol { get; set; }

            public string Value { get; set; }
        }
    }
}
