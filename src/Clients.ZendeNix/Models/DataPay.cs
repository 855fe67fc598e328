using Newtonsoft.Json;

namespace Clients.ZendeNix.Models
{
    /// <summary>
    /// Общие данные оплаты, отдаваемые в виджете андроид клиента
    /// </summary>
    public class DataPay
    {
        /// <summary>
        /// Полная сумма покупки
        /// </summary>
        [JsonProperty("start_cost")]
        public decimal StartCost { get; set; }

        /// <summary>
        /// Сумма к оплате
        /// </summary>
        [JsonProperty("cost")]
        public decimal Cost { get; set; }

        /// <summary>
        /// Чаевые
        /// </summary>
        [JsonProperty("tips")]
        public decimal Tips { get; set; }

        /// <summary>
        /// Списание бонусов
        /// </summary>
        [JsonProperty("cashback_spend")]
        public decimal CashbackSpend { get; set; }

        /// <summary>
        /// Начисление бонусов
        /// </summary>
        [JsonProperty("cashback_client")]
        public decimal CashbackClient { get; set; }

        /// <summary>
        /// Эквивалент
        /// </summary>
        [JsonProperty("eqv")]
        public decimal Eqv { get; set; }

        /// <summary>
        /// Полная сумма покупки
        /// </summary>
        [JsonProperty("total_cost")]
        public decimal TotalCost { get; set; }
    }
}
