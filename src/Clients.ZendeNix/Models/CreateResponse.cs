using Newtonsoft.Json;

namespace Clients.ZendeNix.Models
{
    /// <summary>
    /// SaleToken is the value Return, CheckPayment and SubscrubeOnPayCallback take. The key qrKey
    /// is camelCase, unlike the others.
    /// </summary>
    public class CreateResponse : ResponseBase
    {
        /// <summary>
        /// QR-код для оплаты операции
        /// </summary>
        [JsonProperty("qrKey")]
        public string QrKey { get; set; }

        /// <summary>
        /// Код операции для проведения обратных операций (Отмена, возврат)
        /// </summary>
        [JsonProperty("sale_token")]
        public string SaleToken { get; set; }

        /// <summary>
        /// Данные для подписки
        /// </summary>
        [JsonProperty("data_socket")]
        public SocketData DataSocket { get; set; }
    }
}
