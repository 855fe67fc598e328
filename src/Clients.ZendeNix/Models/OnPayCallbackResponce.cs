using Newtonsoft.Json;

namespace Clients.ZendeNix.Models
{
    /// <summary>
    /// Статус оплаты транзакции
    /// </summary>
    public class OnPayCallbackResponce
    {
        /// <summary>
        /// Код операции для проведения обратных операций (Отмена, возврат)
        /// </summary>
        [JsonProperty("sale_token")]
        public string SaleToken { get; set; }

        /// <summary>
        /// Результат проведения операции, при статусе выполнения операции отличном от 1 данное поле будет null
        /// [0 - неуспешно] [1 - успешно]
        /// </summary>
        [JsonProperty("result")]
        public bool Result { get; set; }

        /// <summary>
        /// Данные транзакции
        /// </summary>
        [JsonProperty("data_pay")]
        public DataPay DataPay { get; set; }
    }
}
