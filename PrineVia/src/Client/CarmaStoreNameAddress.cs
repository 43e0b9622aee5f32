namespace PrineVia.Client
{
    /// <summary>
    /// Хранилище сертификатов сервиса: размещение ("sscu", "sslm", ...), адрес и имя.
    /// Sent as is in the currentStores and storeAddress fields of a request.
    /// </summary>
    public class CarmaStoreNameAddress
    {
        public string location;
        public string address;
        public string name;
    }
}
