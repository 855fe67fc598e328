/*
 * Status fields shared by the response models derived from it: code maps to ResponseCode, the
 * CodeError key maps to ResponseCodeError, and error holds the message text.
 */
using Clients.ZendeNix.Enums;
using Newtonsoft.Json;

namespace Clients.ZendeNix.Models
{
    public class ResponseBase
    {
        [JsonProperty("code")]
        public ResponseCode Code { get; set; }

        [JsonProperty("CodeError")]
        public ResponseCodeError CodeError { get; set; }

        [JsonProperty("error")]
        public string Error { get; set; }
    }
}
