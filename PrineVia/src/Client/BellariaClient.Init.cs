using System;
using System.Windows.Forms;
using System.IO;
using System.Web;

using System.Web.Script.Serialization;


namespace PrineVia.Client
{
    public partial class BellariaClient   // класс для очень базового взаимодействия: возвращает короткие или совсем короткие данные)
    {
        public void ShowSign(Stream data, byte[] signature = null)
        {
            dynamic request = GetRequestObjStream(caMode.mode_streamshowsign);
            if (signature != null)   // если передана подпись, то отобразить что-то в плавающем окошке
            {
                request.sendSignData = Convert.ToBase64String(signature);
            }
            // A zero-length array still sends an empty sendSignData, but the request is marked
            // attached, as with null.
            request.isAttached = signature == null || signature.Length == 0;
            RequestJsonBinStream(request, data);
        }



        /// <summary>
        /// Устанавливает основные параметры, проверяет доступность сервиса.
        /// Исключение в случае недоступности.
        /// </summary>
        /// <param name="initStr">Исходная строка настроек</param>
        public void Init(string initStr)
        {
            InitString = initStr;
            string data;
            PingService(true, out data);
            // Any non-empty ping text becomes the exception message; InitString stays set even
            // when this throws.
            if (data.Length > 0)
            {
                throw new Exception(data);
            }
        }
    }
}
