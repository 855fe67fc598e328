using System;

namespace Clients.ZendeNix.Models
{
    /// <summary>
    /// Server is the base URL for both clients. PayLifetimeInSecond is sent as lifetime, PosKey as
    /// pos_key. ApiKey and UserToken are read once, at construction.
    /// </summary>
    public class Settings
    {
        /// <summary>
        /// Адрес сервера авторизации
        /// </summary>
        public Uri Server { get; set; }

        /// <summary>
        /// Апи ключ
        /// </summary>
        public string ApiKey { get; set; }

        /// <summary>
        /// Токен пользователя
        /// </summary>
        public string UserToken { get; set; }

        /// <summary>
        /// Серийный номер платежного терминала
        /// </summary>
        public string MachineToken { get; set; }
        
        /// <summary>
        /// Время жизни запроса на оплату в секундах
        /// </summary>
        public int PayLifetimeInSecond { get; set; }
        
        /// <summary>
        /// Ключ кассы
        /// </summary>
        public string PosKey { get; set; }
    }
}
