/*
 * Checks three small helpers: turning a CAD transparency percentage into an image alpha value,
 * reading an enum member's description, and renaming a dictionary key in place.
 */
using ArcGIS.Common;
using ArcGIS.TransientHelper;
using ArcGIS.WebFeature;
using System.Collections.Generic;
using Xunit;

namespace ArcGIS.Tests
{
    public class HelperTests
    {
        [Fact]
        public void CadTransparencyBecomesImageAlpha()
        {
            Assert.Equal(255, ImageHelper.CadTransparencyToImageTransparency(0));
            // The expected 178 matches 255 scaled by the 70 percent left opaque, which is 178.5,
            // without its half.
            Assert.Equal(178, ImageHelper.CadTransparencyToImageTransparency(30));
            // Fully transparent still keeps alpha 1, and values outside 0 to 100 count as 50.
            Assert.Equal(1, ImageHelper.CadTransparencyToImageTransparency(100));
            Assert.Equal(128, ImageHelper.CadTransparencyToImageTransparency(-1));
            Assert.Equal(128, ImageHelper.CadTransparencyToImageTransparency(101));
        }

        [Fact]
        public void DescriptionFallsBackToTheName()
        {
            // The geometry member gives a text shorter than its name. kLogin gives its own name
            // unchanged, which is the fallback the test name describes.
            Assert.Equal("Envelope", QueryFeatureLayerEntity.eGeometryType.esriGeometryEnvelope.GetDescription());
            Assert.Equal("kLogin", NetHelper.RequestType.kLogin.GetDescription());
        }

        [Fact]
        public void RenameKeyMovesTheValueAndIgnoresAMissingKey()
        {
            var dic = new Dictionary<string, int> { ["old.dwg"] = 1, ["other.dwg"] = 2 };

            // The renamed entry keeps its value and the other entry is untouched. Renaming an
            // absent key throws nothing and leaves the dictionary as it was.
            dic.RenameKey("old.dwg", "new.dwg");
            Assert.Equal(new Dictionary<string, int> { ["new.dwg"] = 1, ["other.dwg"] = 2 }, dic);
            dic.RenameKey("missing.dwg", "x.dwg");
            Assert.Equal(2, dic.Count);
            Assert.False(dic.ContainsKey("x.dwg"));
        }
    }
}
