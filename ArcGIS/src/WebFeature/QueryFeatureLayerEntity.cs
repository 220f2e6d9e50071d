/*
 * Parameters of a feature layer query, held as strings or flags. They cover output format,
 * geometry filter, spatial references, object ids, output fields, token and where clause.
 */
namespace ArcGIS.WebFeature
{
    using System.ComponentModel;

    public class QueryFeatureLayerEntity
    {
        public string F { get; set; }

        public string Geometry { get; set; }

        public string GeometryType { get; set; }

        public string InSR { get; set; }

        public string ObjectIds { get; set; }

        public string OutFields { get; set; }

        public string OutSR { get; set; }

        public bool ReturnGeometry { get; set; }

        public bool ReturnTrueCurves { get; set; }

        public bool ReturnZ { get; set; }

        public string Token { get; set; }

        public string Where { get; set; }

        /// <summary>
        /// Each member's Description attribute holds a short geometry name; for example,
        /// esriGeometryPolyline carries Polyline, which can be read by reflection on the enum
        /// field.
        /// </summary>
        public enum eGeometryType
        {
            [Description("Envelope")]
            esriGeometryEnvelope,
            [Description("Polygon")]
            esriGeometryPolygon,
            [Description("Polyline")]
            esriGeometryPolyline,
            [Description("Multipoint")]
            esriGeometryMultipoint,
            [Description("Point")]
            esriGeometryPoint
        }
    }
}
