/*
 * One cart line with title, amount and price, serialized into the items array of the payment
 * create request.
 */
using Newtonsoft.Json;

namespace Clients.ZendeNix.Models
{
    public class OrderItem
    {
        [JsonProperty("title")]
        public string Title { get; set; }

        [JsonProperty("amount")]
        public decimal Amount { get; set; }

        [JsonProperty("price")]
        public decimal Price { get; set; }
    }
}
