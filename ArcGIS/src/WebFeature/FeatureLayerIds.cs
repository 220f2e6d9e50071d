/*
 * JSON model of an object id query result: the name of the id field and the list of ids.
 */
namespace ArcGIS.WebFeature
{
    using System.Collections.Generic;

    public class FeatureLayerIds
    {
        public string ObjectIdFieldName { get; set; }

        public List<int> ObjectIds { get; set; }
    }
}
