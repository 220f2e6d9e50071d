/*
 * Geocoding response whose candidates array is read into ResultsList.
 */
namespace ArcGIS.WorldMapImage
{
    using CADFramework.Common;
    using Newtonsoft.Json;
    using System.Collections.Generic;

    public class LocationServices
    {
        [JsonProperty("candidates")]
        public List<LocationInfo> ResultsList { get; set; }
    }
}
