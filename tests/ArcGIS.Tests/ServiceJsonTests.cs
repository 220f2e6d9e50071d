/*
 * Deserializes service JSON replies into the plug-in's model types and checks what they give. The
 * map service reply becomes a map image detail tied to an open drawing, which is then saved and
 * loaded through JsonMapLayerSettings. The feature service replies check layer lists, spatial
 * references, extents and a renderer. The last test checks that paths and rings come out as lists
 * of points.
 */
using ArcGIS.Common;
using ArcGIS.WebFeature;
using ArcGIS.WorldMapImage;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Linq;
using Xunit;
using Application = Gssoft.Gscad.ApplicationServices.Core.Application;

namespace ArcGIS.Tests
{
    /// <summary>
    /// Service replies as the plug-in reads them; the map layer's tile maps need a drawing open in
    /// the CAD stand-in.
    /// </summary>
    public class ServiceJsonTests
    {
        /// <summary>
        /// A map service reply with two feature layers and a full extent whose spatial reference
        /// has both wkid and latestWkid. Its fractional extent values show that decimals survive a
        /// save and load.
        /// </summary>
        private const string MapServiceJson = @"{""currentVersion"":10.81,""capabilities"":""Map,Query,Data"",
            ""layers"":[{""id"":0,""name"":""Cities"",""parentLayerId"":-1,""defaultVisibility"":true,""subLayerIds"":null,
            ""minScale"":0,""maxScale"":0,""type"":""Feature Layer"",""geometryType"":""esriGeometryPoint""},
            {""id"":1,""name"":""Rivers"",""parentLayerId"":-1,""defaultVisibility"":true,""subLayerIds"":null,
            ""minScale"":0,""maxScale"":0,""type"":""Feature Layer"",""geometryType"":""esriGeometryPolyline""}],
            ""fullExtent"":{""xmin"":-100.5,""ymin"":-50,""xmax"":200,""ymax"":75.25,""spatialReference"":{""wkid"":102100,""latestWkid"":3857}}}";

        [Fact]
        public void MapServiceBecomesMapImageDetailThatSavesAndLoads()
        {
            // A unique temporary .dwg name gives a document whose Name is compared with the tile
            // map's Owner.
            var doc = Application.DocumentManager.Open(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".dwg"));
            var mapLayerInfo = JsonConvert.DeserializeObject<MapLayerInfo>(MapServiceJson);

            // The expected name is the first layer's, Cities. The portal item id is the id value
            // in the item address, abc.
            var detail = mapLayerInfo.ToJsonMapImageDetail("https://h/MapServer", "https://www.arcgis.com/home/item.html?id=abc", doc.Name);

            Assert.Equal("Cities", detail.Name);
            Assert.Equal("abc", detail.PortalItemId);
            // Identify support is expected for this reply, whose capabilities list Map, Query and
            // Data.
            Assert.True(detail.IsSupportIdentify);
            Assert.Equal(new[] { "Cities", "Rivers" }, detail.SubLayers.Select(layer => layer.Name));
            // Exactly one tile map is expected. It has viewport 2, the open document as owner, no
            // bounding yet and transparency 30.
            var tileMap = Assert.Single(detail.TileMapDic).Value;
            Assert.Equal(2, tileMap.ViewportNumber);
            Assert.Equal(doc.Name, tileMap.Owner);
            Assert.True(tileMap.CurrentBounding.IsInvalid);
            Assert.Equal(30, tileMap.MapTransparency);

            // The detail is put inside JsonMapLayerSettings, serialized and read back, the same
            // path stored settings take.
            string szSaved = JsonConvert.SerializeObject(new JsonMapLayerSettings { MapDetails = { detail } });
            var loaded = JsonConvert.DeserializeObject<JsonMapLayerSettings>(szSaved).MapDetails.Single();
            Assert.Equal(new[] { -100.5, -50, 200, 75.25 },
                new[] { loaded.FullExtent.XMin, loaded.FullExtent.YMin, loaded.FullExtent.XMax, loaded.FullExtent.YMax });
            Assert.Equal("https://h/MapServer", loaded.SourceUri);
            // The extent and the source address come back from the saved text, but the tile maps
            // do not, so the loaded detail has none.
            Assert.Null(loaded.TileMapDic);
        }

        [Fact]
        public void FeatureServiceLayersAndDrawingInfo()
        {
            // A feature service reply with one layer, a spatial reference at the top level and a
            // full extent that is read into FeatureFullExtent.
            var layerInfo = JsonConvert.DeserializeObject<FeatureLayerLayerInfo>(@"{""layers"":[{""id"":3,""name"":""Roads"",
                ""type"":""Feature Layer"",""geometryType"":""esriGeometryPolyline""}],
                ""spatialReference"":{""wkid"":102100,""latestWkid"":3857},""fullExtent"":{""xmin"":1,""ymin"":2,""xmax"":3,""ymax"":4}}");
            Assert.Equal(3, layerInfo.LayerList.Single().Id);
            Assert.Equal(3857, layerInfo.SpatialReference.LatestWkid);
            Assert.Equal(4, layerInfo.FeatureFullExtent.YMax);

            // A layer reply with a unique value renderer on field KIND. Its one class gives a
            // solid fill colour as four numbers and a black outline.
            var drawingInfo = JsonConvert.DeserializeObject<FeatureLayerDrawingInfo>(@"{""geometryType"":""esriGeometryPolygon"",
                ""hasZ"":true,""extent"":{""xmin"":1,""ymin"":2,""xmax"":3,""ymax"":4},""types"":[],
                ""drawingInfo"":{""renderer"":{""type"":""uniqueValue"",""field1"":""KIND"",""uniqueValueInfos"":[
                {""value"":""2"",""label"":""Lake"",""symbol"":{""type"":""esriSFS"",""style"":""esriSFSSolid"",""color"":[0,92,230,255],
                ""outline"":{""color"":[0,0,0,255]}}}]}}}");
            var renderer = drawingInfo.DrawingInfo.Renderer;
            // The renderer's type is kept as text, so it is compared with the enum member's name.
            Assert.Equal(FeatureLayerDrawingInfo.Renderer.RenderLayerType.uniqueValue.ToString(), renderer.Type);
            Assert.Equal("KIND", renderer.Field1);
            Assert.Equal(new[] { 0, 92, 230, 255 }, renderer.UniqueValueInfosList.Single().Symbol.Color);
            Assert.True(drawingInfo.HasZ);
            Assert.Equal(3, drawingInfo.Extent.XMax);
            // The plug-in records a layer's FeatureType as the geometry type's description.
            Assert.Equal("Polygon", ((QueryFeatureLayerEntity.eGeometryType)Enum.Parse(
                typeof(QueryFeatureLayerEntity.eGeometryType), drawingInfo.GeometryType)).GetDescription());
        }

        [Fact]
        public void FeaturesGiveTheirPathsOrRings()
        {
            // One feature has two paths and the other a single ring whose first point is repeated
            // as its last.
            var entity = JsonConvert.DeserializeObject<FeatureLayerEntity>(@"{""fields"":[{""name"":""OBJECTID"",""type"":""esriFieldTypeOID""}],
                ""features"":[{""attributes"":{""OBJECTID"":1},""geometry"":{""paths"":[[[0,0],[1,1]],[[5,5],[6,6],[7,5]]]}},
                {""attributes"":{""OBJECTID"":2},""geometry"":{""rings"":[[[0,0],[1,0],[1,1],[0,0]]]}}]}");

            Assert.Equal(FeatureLayerEntity.FieldsClass.EsriFieldType.esriFieldTypeOID, (FeatureLayerEntity.FieldsClass.EsriFieldType)Enum.Parse(
                typeof(FeatureLayerEntity.FieldsClass.EsriFieldType), entity.Fields.Single().Type));
            // FinalResults holds the point lists of whichever of paths or rings the geometry has.
            // Each inner list is one path or ring, and each point is an array of coordinates.
            var paths = entity.Features[0].Geometry.FinalResults;
            Assert.Equal(2, paths.Count);
            // The second path's third point is [7,5].
            Assert.Equal(new[] { 7.0, 5.0 }, paths[1][2]);
            var rings = entity.Features[1].Geometry.FinalResults;
            // The ring keeps all four points, including the closing repeat.
            Assert.Equal(4, Assert.Single(rings).Count);
        }
    }
}
