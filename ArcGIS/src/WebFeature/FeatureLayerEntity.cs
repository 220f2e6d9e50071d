/*
 * JSON model of a feature query result: a list of features plus field definitions. Each feature
 * has untyped attributes and a geometry made of nested coordinate lists. FinalResults lets callers
 * read line paths and polygon rings through one property.
 */
namespace ArcGIS.WebFeature
{
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;

    public class FeatureLayerEntity
    {
        public List<FeaturesClass> Features { get; set; }

        public List<FieldsClass> Fields { get; set; }

        public class FeaturesClass
        {
            public object Attributes { get; set; }

            public GeometryClass Geometry { get; set; }

            public class GeometryClass
            {
                [JsonProperty("Paths")]
                public List<List<List<double>>> Paths { get; set; }

                [JsonProperty("Rings")]
                public List<List<List<double>>> Rings { get; set; }

                /// <summary>
                /// Returns Paths when it is present and Rings otherwise. Paths wins when both are
                /// set, and the result is null when both are null.
                /// </summary>
                public List<List<List<double>>> FinalResults
                {
                    get
                    {
                        if (this.Paths == null)
                        {
                            return this.Rings;
                        }
                        return this.Paths;
                    }
                }
            }
        }

        public class FieldsClass
        {
            public string Alias { get; set; }

            public string DefaultValue { get; set; }

            public string Domain { get; set; }

            public string Name { get; set; }

            public string SqlType { get; set; }

            public string Type { get; set; }

            /// <summary>
            /// The explicit numbers differ from declaration order, so casting an int picks a member
            /// by its number; for example, 2 gives esriFieldTypeString.
            /// </summary>
            public enum EsriFieldType
            {
                esriFieldTypeDouble = 3,
                esriFieldTypeInteger = 1,
                esriFieldTypeOID = 0,
                esriFieldTypeString = 2
            }
        }
    }
}
