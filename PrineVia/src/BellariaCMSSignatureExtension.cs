using System.Collections.Generic;

namespace PrineVia
{
    /// <summary>
    /// Расширение подписи CMS (пользовательский атрибут подписи).
    /// </summary>
    public class BellariaCMSSignatureExtension
    {
        #region Constants
        /// <summary>
        /// Идентификатор графической подписи.
        /// </summary>
        public const string GraphSignExtensionOID = "1.2.840.113549.1.7.1";

        /// <summary>
        /// Идентификатор метки доверенного времени.
        /// </summary>
        public const string TimeStampExtensionOID = "1.2.840.113549.1.9.16.2.14";

        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets Объектный идентификатор расширения
        /// </summary>
        public string OID { get; set; }

        /// <summary>
        /// Gets or sets Содержимое расширения
        /// </summary>
        public object Data { get; set; }

        /// <summary>
        /// Gets or sets Строковая интерпретация данных расширения.
        /// </summary>
        public string IntrepetedString { get; set; }

        /// <summary>
        /// Gets or sets Наименование расширения.
        /// </summary>
        public string Name { get; set; }
        #endregion

        #region Methods
        /// <summary>
        /// Разбор расширения по данным из коллекции
        /// </summary>
        /// <param name="dictionary">Данные об расширении подписи (как загружены из JSON).</param>
        /// <returns>Экземпляр класса расширения подписи.</returns>
        internal static BellariaCMSSignatureExtension ParseDictionary(Dictionary<string, object> dictionary)
        {
            // A null dictionary gives null. A missing key throws KeyNotFoundException, and a
            // non-string value under a string key throws InvalidCastException.
            if (dictionary == null)
            {
                return null;
            }

            BellariaCMSSignatureExtension extension;
            string oID = (string)dictionary["ExtensionOID"];
            object data = dictionary["ExtensionInterpretedData"];
            string intrepetedString = (string)dictionary["ExtensionInterpretedString"];
            string name = (string)dictionary["ExtensionName"];

            // The OID picks the subclass that interprets Data; unknown OIDs keep the base class,
            // whose ParseData does nothing.
            switch (oID)
            {
                case GraphSignExtensionOID:
                    extension = new BellariaCMSGraphSignExtension();
                    break;
                case TimeStampExtensionOID:
                    extension = new BellariaCMSTimeStampExtension();
                    break;
                default:
                    extension = new BellariaCMSSignatureExtension();
                    break;
            }

            // All properties are set before ParseData, because overrides read them.
            extension.OID = oID;
            extension.Data = data;
            extension.IntrepetedString = intrepetedString;
            extension.Name = name;
            extension.ParseData();

            return extension;
        }

        /// <summary>
        /// Обработка интерпретированных данных, загруженных из JSON. Метод должен быть переопределен в производном классе расширения.
        /// </summary>
        internal virtual void ParseData()
        {

        }
        #endregion
    }
}
