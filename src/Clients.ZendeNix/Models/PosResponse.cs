/*
 * Sales point returned by the POS endpoints; it maps the JSON keys name, key and active and also
 * carries the shared response code fields.
 */
using Newtonsoft.Json;

namespace Clients.ZendeNix.Models
{
    public class PosResponse : ResponseBase
    {
        [JsonProperty("name")]
        public string PosName { get; set; }

        [JsonProperty("key")]
        public string PosKey { get; set; }

        [JsonProperty("active")]
        public bool IsEnabled { get; set; }
    }
}
