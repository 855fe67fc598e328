using Newtonsoft.Json;

namespace Clients.ZendeNix.Models
{
    /// <summary>
    /// A missing status field reads as 0, which means in progress. Result stays null unless Status
    /// is 1, so check Status before Result.
    /// </summary>
    public class CheckPaymentResponse : ResponseBase
    {
        /// <summary>
        /// Код операции для проведения обратных операций (Отмена, возврат)
        /// </summary>
        [JsonProperty("sale_token")]
        public string SaleToken { get; set; }

        /// <summary>
        /// Статус выполнения операции
        /// [0 или null - Операция в процессе] [1 - Операция выполнена] [-1 - Операция закрыта по таймауту] [2 - Операция закрыта] [-2 - Операция отменена]
        /// </summary>
        [JsonProperty("status")]
        public short Status { get; set; }

        /// <summary>
        /// Результат проведения операции, при статусе выполнения операции отличном от 1 данное поле будет null
        /// [0 - неуспешно] [1 - успешно]
        /// </summary>
        [JsonProperty("result")]
        public bool? Result { get; set; }

        /// <summary>
        /// Данные транзакции
        /// </summary>
        [JsonProperty("data_pay")]
        public DataPay DataPay { get; set; }
    }
}
