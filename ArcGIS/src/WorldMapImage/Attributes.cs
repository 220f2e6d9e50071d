/*
 * Address fields read from a geocoding candidate's attributes: address type, city, matched address
 * and street address.
 */
namespace ArcGIS.WorldMapImage
{
    using Newtonsoft.Json;

    public class Attributes
    {
        [JsonProperty("Addr_type")]
        public string Addr_type { get; set; }

        [JsonProperty("City")]
        public string City { get; set; }

        [JsonProperty("Match_addr")]
        public string Match_addr { get; set; }

        [JsonProperty("StAddr")]
        public string StAddr { get; set; }
    }
}
