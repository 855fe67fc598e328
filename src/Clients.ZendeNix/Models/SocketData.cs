/*
 * Websocket connection details, delivered as data_socket in the payment create response: two
 * server addresses and an access token.
 */
using Newtonsoft.Json;

namespace Clients.ZendeNix.Models
{
    public class SocketData
    {
        [JsonProperty("socket_server")]
        public string SocketServer { get; set; }

        [JsonProperty("web_socket_server")]
        public string WebWocketServer { get; set; }

        [JsonProperty("access_token")]
        public string AccessToken { get; set; }
    }
}
