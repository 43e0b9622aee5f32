/*
 * Sends a JSON request, optionally followed by a zero byte and raw file bytes, to the client's
 * endpoint and splits the reply the same way. The reply's errorCode decides whether to throw or to
 * return the parsed object along with the trailing bytes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web.Script.Serialization;
using System.IO;

namespace PrineVia.Client
{
    public partial class BellariaClient
    {
        protected dynamic RequestJsonBin(dynamic obj, byte[] inFileData, out byte[] outFileData)
        {
            var request = CarmaRequest.Create(this.url, this.accessToken);

            if (inFileData != null && inFileData.Length != 0)
            {
                // Records the payload length on the request object before it is serialized, so the
                // JSON carries the size of the bytes that follow.
                obj.fileDataSize = inFileData.Length;
            }

            using (var writer = new BinaryWriter(request.GetRequestStream()))
            {
                var jsonData = this.jsonSerializer.Serialize(obj);

                writer.Write(Encoding.UTF8.GetBytes(jsonData));

                if (inFileData != null && inFileData.Length != 0)
                {
                    // BinaryWriter's default UTF-8 encoding writes this char as the single zero
                    // byte that separates the JSON from the file data.
                    writer.Write((char)0);
                    writer.Write(inFileData);
                }
            }

            byte[] resultData;

            using (var memoryStream = new MemoryStream())
            {
                using (var responseStream = request.GetResponseStream())
                    responseStream.CopyTo(memoryStream);
                resultData = memoryStream.ToArray();
            }

            // The first zero byte ends the JSON; for a 10-byte reply with zero at index 6, bytes
            // 0–5 are JSON and bytes 7–9 are file data.
            var jsonDataLength = Array.IndexOf(resultData, (byte)'\0');

            if (jsonDataLength == -1)
            {
                jsonDataLength = resultData.Length;
            }



            // Чтение JSON-данных

            var jsonStringData = Encoding.UTF8.GetString(resultData.Take(jsonDataLength).ToArray());
            dynamic resultObj = this.jsonSerializer.Deserialize<dynamic>(jsonStringData);

            // A certificate-lookup error code becomes NeedCertException carrying needCertId; any
            // other nonzero code throws with the server's message.
            if (resultObj["errorCode"] != 0)
            {
                // Исключение требующего действия со стороны имеющего электронную подпись
                if (resultObj["errorCode"] == BellariaServiceException.BELLARIA_E_FINDCERT)
                    throw new NeedCertException(resultObj["needCertId"]);

                // Иное исключение сервера
                throw new BellariaServiceException(resultObj["errorMessage"]);
            }


            // Чтение файловых данных

            // Количество файловых данных.
            int fileDataSize = resultObj["fileDataSize"];

            // With no separator, skipping past the end yields an empty array.
            outFileData = resultData.Skip(jsonDataLength + 1).ToArray();

            // Receiving fewer bytes than the declared size throws, but extra bytes are kept.
            if (fileDataSize > outFileData.Length)
            {
                throw new BellariaServiceException("Отсутствуют данные для обработки");
            }

            return resultObj;
        }
    }
}
