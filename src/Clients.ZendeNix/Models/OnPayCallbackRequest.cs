/*
 * Message sent over the websocket to subscribe to the payment result for one sale token.
 */
using Newtonsoft.Json;

namespace Clients.ZendeNix.Models
{
    public class OnPayCallbackRequest
    {
        [JsonProperty("sale_token")]
        public string SaleToken { get; set; }
    }
}
