/*
 * Holds the GIS state of one drawing: world map image layers, web and document feature layers
 * keyed by string, an optional project area, the drawn location markers, an extent-visibility flag
 * and the coordinate system. The constructor starts every collection empty so callers can add
 * without null checks. HaveGISData can only change through the CoordinateSystem setter.
 */
using ArcGIS.CoordinateSystem;
using ArcGIS.TransientHelper;
using ArcGIS.WorldMapImage;
using ArcGIS.WebFeature;
using System.Collections.Generic;
using ArcGIS.DocumentFeature;

namespace ArcGIS.Common
{
    public class ArcGISInformation
    {
        public ArcGISInformation()
        {
            this.WorldMapLayers = new List<JsonMapImageDetail>();
            this.WebFeatureLayers = new Dictionary<string, WebFeatureLayerInfo>();
            this.DocumentFeatureLayers = new Dictionary<string, DocumentFeatureInformation>();

            this.LocationMarkersList = new List<TransientLocationMarker>();

            this.ExtentVisible = false;

            this.HaveGISData = false;
        }

        public List<JsonMapImageDetail> WorldMapLayers { get; set; }
        public Dictionary<string, WebFeatureLayerInfo> WebFeatureLayers { get; set; }

        public Dictionary<string, DocumentFeatureInformation> DocumentFeatureLayers { get; set; }

        public TransientProjectArea ProjectArea { get; set; }

        public List<TransientLocationMarker> LocationMarkersList { get; set; }

        public bool ExtentVisible { get; set; }

        public XmlCoordinateSystem CoordinateSystem
        {
            get => m_CoordinateSystem;
            set
            {
                m_CoordinateSystem = value;
                // HaveGISData follows the last assignment: setting a coordinate system makes it
                // true, and setting null makes it false again.
                this.HaveGISData = this.CoordinateSystem != null;
            }
        }
        public bool HaveGISData { get; private set; }

        private XmlCoordinateSystem m_CoordinateSystem;

        /// <summary>
        /// Returns the same list instance as WorldMapLayers, so changes made by the caller show up
        /// there too.
        /// </summary>
        public List<JsonMapImageDetail> GetWorldMapLayers()
        {
            return this.WorldMapLayers;
        }
    }
}
