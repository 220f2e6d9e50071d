/*
 * Describes a web feature layer as it is tied to a drawing: connection and portal data, service
 * capabilities, geometry flags, attribute values and id lists. Per-subtype details are kept in a
 * dictionary. The constructor creates the attribute dictionary, the subtype dictionary and the
 * original id list, but leaves ModifiedIDs null.
 */
namespace ArcGIS.WebFeature
{
    using System.Collections.Generic;

    public class WebFeatureLayerInfo
    {
        public WebFeatureLayerInfo()
        {
            this.ESRI_ATTRIBUTES = new Dictionary<string, object>();
            this.ESRI_Subtypes = new Dictionary<string, SubLayerInfo>();
            this.OriginalIDs = new List<object[]>();
        }

        public string BlockName { get; set; }

        public object CadLayerName { get; set; }

        public int Capabilities { get; set; }

        public string ConnectionURL { get; set; }

        public string DEFINITIONEXPRESSION { get; set; }

        public Dictionary<string, object> ESRI_ATTRIBUTES { get; set; }

        public Dictionary<string, SubLayerInfo> ESRI_Subtypes { get; set; }

        public string FeatureType { get; set; }

        public bool HasCurves { get; set; }

        public bool HasM { get; set; }

        public bool HasZ { get; set; }

        public List<object> ModifiedIDs { get; set; }

        public string OID { get; set; }

        /// <summary>
        /// Each entry is an object array rather than a single id value.
        /// </summary>
        public List<object[]> OriginalIDs { get; set; }

        public string PortalItemId { get; set; }

        public string PortalURL { get; set; }

        public bool QueryOnly { get; set; }

        public int ServiceCapabilities { get; set; }

        public string ServiceFullName { get; set; }

        public string SourceDrawingInfo { get; set; }

        public string SourceTypes { get; set; }

        public string SubtypeField { get; set; }

        /// <summary>
        /// Settings for one subtype, stored in ESRI_Subtypes under a string key. Its constructor
        /// creates its own attribute dictionary, so that dictionary starts empty rather than null.
        /// </summary>
        public class SubLayerInfo
        {
            public SubLayerInfo()
            {
                this.ESRI_ATTRIBUTES = new Dictionary<string, object>();
            }

            public string BlockName { get; set; }

            public object CadLayerName { get; set; }

            public Dictionary<string, object> ESRI_ATTRIBUTES { get; set; }

            public string FeatureQuery { get; set; }

            public string SubtypeLayer { get; set; }

            public string SubtypeValue { get; set; }
        }
    }
}
