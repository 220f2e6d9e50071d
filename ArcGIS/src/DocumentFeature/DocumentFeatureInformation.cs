/*
 * A plain data holder for a document feature. The constructor creates ESRI_ATTRIBUTES empty, so
 * callers can add attributes at once unless they replace the dictionary.
 */
using System.Collections.Generic;

namespace ArcGIS.DocumentFeature
{
    public class DocumentFeatureInformation
    {
        public DocumentFeatureInformation()
        {
            ESRI_ATTRIBUTES = new Dictionary<string, object>();
        }
        public string DocFeatureName { get; set; }
        public string BlockName { get; set; }
        public string CadLayerName { get; set; }
        public Dictionary<string ,object> ESRI_ATTRIBUTES { get; set; }
        public string FeatureQuery { get; set; }
        public string FeatureType { get; set; }
    }
}
