using PrineVia.Client;

namespace PrineVia
{
    /// <summary>
    /// Контекст сервиса криптографии: клиент, через который идут операции.
    /// </summary>
    public class BellariaCryptoServiceContext
    {
        /// <summary>
        /// Context used when none is given; its client targets BellariaClient.DefaultUrl
        /// (http://127.0.0.1:8080) and can be pointed elsewhere through UrlAddress.
        /// </summary>
        public static readonly BellariaCryptoServiceContext DefaultInstance = new BellariaCryptoServiceContext(new BellariaClient());

        public BellariaCryptoServiceContext(BellariaClient client)
        {
            BellariaClient = client;
        }

        public BellariaClient BellariaClient { get; private set; }
    }
}
