using System;
using System.IO;
using System.IO.Pipes;
using System.Security.Principal;

namespace PrineVia.Client
{
    /// <summary>
    /// Унифицированный запрос к сервису
    /// </summary>
    public abstract class CarmaRequest
    {
        /// <summary>
        /// Создание запроса
        /// </summary>
        /// <param name="url">Адрес запроса</param>
        /// <returns>Соответствующая запросу реализация</returns>
        public static CarmaRequest Create(string url, string accessToken)
        {
            if (url.StartsWith("http"))
                return new CarmaHttpRequest(url, accessToken);
            else if (url.StartsWith("pipe"))
                return new CarmaPipeRequest(url);
            else if (url.StartsWith("smem"))
                return new CarmaSMemRequest(url);
            else if (url.IndexOf(AddressParser.ProtocolSeparator) == -1)
                //по умолчанию считаем что локальный адрес
                return new CarmaPipeRequest("pipe://" + url);
            else
                throw new Exception("Протокол не поддерживается.");
        }
        /// <summary>
        /// Получить поток для записи информации в запрос
        /// </summary>
        /// <returns></returns>
        public abstract Stream GetRequestStream();
        /// <summary>
        /// Получить поток для чтения ответа
        /// </summary>
        /// <returns></returns>
        public abstract Stream GetResponseStream();
        /// <summary>
        /// Тип передаваемых данных
        /// </summary>
        public abstract string ContentType { get; set; }
        /// <summary>
        /// Тип запроса
        /// </summary>
        public abstract string Method { get; set; }
    }
}
