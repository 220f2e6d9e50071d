/*
 * Checks two coordinate-system helpers. InitCoordinateResources fills four lists from the embedded
 * coordinate resources. GetJsonCoordinate turns one system's WKT text into a JSON string for a
 * request, and can URL-encode it.
 */
using ArcGIS.CoordinateSystem;
using System.Linq;
using System.Web;
using Xunit;

namespace ArcGIS.Tests
{
    public class CoordinateTests
    {
        [Fact]
        public void EmbeddedListsLoadSortedByAreaWith3857()
        {
            CoordinateHelper.InitCoordinateResources(out var proj, out var geo, out var vertical, out var all);

            // Assert.Equal compares the sequences element by element, so each list must come in
            // exactly this order. Per the test name, that order is by area, and the combined list
            // mixes the projected and geographic systems.
            Assert.Equal(new[] { 32650, 32633, 3857 }, proj.Select(crdn => crdn.WKID));
            Assert.Equal(new[] { 4490, 4326 }, geo.Select(crdn => crdn.WKID));
            Assert.Equal(new[] { 32650, 4490, 32633, 4326, 3857 }, all.Select(crdn => crdn.WKID));
            // The embedded resources are expected to give no vertical systems.
            Assert.Empty(vertical);
            var webMercator = proj.Find(crdn => crdn.WKID == 3857);
            Assert.Equal(20037508.342789244, webMercator.XYExtent.XMax);
            Assert.False(webMercator.XYExtent.IsInvalid);
            Assert.StartsWith("PROJCS[\"WGS_1984_Web_Mercator_Auxiliary_Sphere\"", webMercator.Information);
        }

        [Fact]
        public void JsonCoordinateEscapesQuotesAndEncodesOnRequest()
        {
            var crdn = new XmlCoordinateSystem { Information = "GEOGCS[\"X\",UNIT[\"Degree\",1.0]]" };

            string json = CoordinateHelper.GetJsonCoordinate(crdn);
            // Each quote inside the WKT gains a backslash, so the whole text sits inside one JSON
            // string value.
            Assert.Equal("{\"wkt\" : \"GEOGCS[\\\"X\\\",UNIT[\\\"Degree\\\",1.0]]\"}", json);
            string encoded = CoordinateHelper.GetJsonCoordinate(crdn, true);
            Assert.DoesNotContain("\"", encoded);
            // The encoded form is a plain URL encoding of the same JSON, so decoding it gives the
            // unencoded result back unchanged.
            Assert.Equal(json, HttpUtility.UrlDecode(encoded));
            // A system with no Information, and a null system, both give null rather than an empty
            // object.
            Assert.Null(CoordinateHelper.GetJsonCoordinate(new XmlCoordinateSystem()));
            Assert.Null(CoordinateHelper.GetJsonCoordinate(null));
        }
    }
}
