namespace PrineVia
{
    /// <summary>
    /// Базовый класс объектов, работающих через контекст сервиса криптографии.
    /// </summary>
    public class BellariaContextObject
    {
        /// <summary>
        /// DefaultInstance unless a derived class sets its own.
        /// </summary>
        protected BellariaCryptoServiceContext context = BellariaCryptoServiceContext.DefaultInstance;
    }
}
