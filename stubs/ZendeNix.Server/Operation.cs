// Заглушка сервера ZendeNix для тестов и примера: операция оплаты, хранимая в памяти.
using System;
using System.Threading.Tasks;
using Clients.ZendeNix.Models;

namespace ZendeNix.Server
{
    /// <summary>
    /// Операция оплаты корзины
    /// </summary>
    public class Operation
    {
        public string PosKey { get; set; }

        public string SaleToken { get; set; }

        public string QrKey { get; set; }

        public decimal Cost { get; set; }

        /// <summary>
        /// Момент, после которого неоплаченная операция считается истекшей
        /// </summary>
        public DateTime Deadline { get; set; }

        /// <summary>
        /// [0 - в процессе] [1 - оплачена] [2 - возврат] [-2 - отменена]
        /// </summary>
        public short Status { get; set; }

        public DataPay DataPay { get; set; }

        /// <summary>
        /// Завершается, когда операция оплачена или отменена: его ждут подписчики веб-сокета
        /// </summary>
        public TaskCompletionSource<OnPayCallbackResponce> Finished { get; } =
            new TaskCompletionSource<OnPayCallbackResponce>(TaskCreationOptions.RunContinuationsAsynchronously);

        /// <summary>
        /// Статус с учетом времени жизни: -1, если операция не оплачена вовремя
        /// </summary>
        public short CurrentStatus
        {
            get { return Status == 0 && DateTime.UtcNow > Deadline ? (short)-1 : Status; }
        }
    }
}
