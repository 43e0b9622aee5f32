using System;

namespace PrineVia
{
    /// <summary>
    /// Дополненное исключение сервиса криптографии BELLARIA.
    /// </summary>
    public class BellariaServiceException : Exception
    {
        #region Constants

        /// <summary>
        /// Успешная завершение операции BELLARIA.
        /// </summary>
        public const int BELLARIA_SUCCESS = 0x00000000;

        /// <summary>
        /// Неудача операции над файлом.
        /// </summary>
        public const int BELLARIA_E_FILE = 16101;

        /// <summary>
        /// Неудача операции хранилищем CAPI.
        /// </summary>
        public const int BELLARIA_E_STORE = 16102;

        /// <summary>
        /// Невозможен поиск сертификата в указанном хранилище.
        /// </summary>
        public const int BELLARIA_E_FINDCERT = 16104;

        /// <summary>
        /// Неудача проверки подписи.
        /// </summary>
        public const int BELLARIA_E_VERIFY = 16109;

        /// <summary>
        /// Нарушение целостности данных сертификата.
        /// </summary>
        public const int BELLARIA_E_BADCERT = 16123;

        /// <summary>
        /// Ошибка проверки цепочки доверия сертификата.
        /// </summary>
        public const int BELLARIA_E_NOVERIFY = 16199;

        /// <summary>
        /// Цепь доверия сертификата верна.
        /// </summary>
        public const int BELLARIA_E_CERT_TRUST_NO_ERROR = 16200;

        /// <summary>
        /// Номер группы ошибок (для сервиса BELLARIA).
        /// </summary>
        public const int FACILITY_BELLARIA = 200;

        /// <summary>
        /// Формат сообщения по умолчанию при создании исключения.
        /// </summary>
        public const string DefaultMessageStringFormat = "Не удалось {0}! Сообщение об ошибке: {1}";
                
        #endregion

        #region Constructors


        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="BellariaServiceException"/> с сообщением об ошибке,
        /// определяющим причину исключения, и внутренним исключением.
        /// </summary>
        /// <param name="message">Сообщение об ошибке, объясняющее причину исключения.</param>
        /// <param name="innerException">Объект исключения, вызвавший текущее исключение, или пустая ссылка
        /// (<b>Nothing</b> в Visual Basic), если внутреннее исключение не задано.</param>
        public BellariaServiceException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="BellariaServiceException"/> с указанным
        /// сообщением об ошибке.
        /// </summary>
        /// <param name="message">Сообщение об ошибке, описывающее причину исключения.</param>
        public BellariaServiceException(string message)
            : base(message)
        {
        }


        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="BellariaServiceException"/> с указанным
        /// именем операции, сообщением об ошибке, определяющим причину исключения, и внутренним исключением.
        /// </summary>
        /// <param name="operationName">Имя произведенной над BELLARIA операции.</param>
        /// <param name="message">Сообщение о причине исключения</param>
        /// <param name="innerException">
        /// Объект исключения, вызвавший текущее исключение, или пустая ссылка (<b>Nothing</b> в Visual Basic),
        /// если внутреннее исключение не задано.
        /// </param>
        public BellariaServiceException(string operationName, string message, Exception innerException)
            : this(string.Format(DefaultMessageStringFormat, operationName, message), innerException)
        {
        }

        #endregion
    }
}
