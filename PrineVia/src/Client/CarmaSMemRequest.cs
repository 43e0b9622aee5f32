/*
 * Implements CarmaRequest over a shared-memory channel through SMemRequest. The constructor takes
 * the server, point name and local path from the URL and opens the point. The caller writes the
 * body to the stream from GetRequestStream. GetResponseStream then puts an HTTP/1.0-style header
 * in front, sends header and body as one buffer, waits for the reply and returns the part after
 * the reply's header block. The request stream is closed inside that call, so an instance serves
 * one exchange.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;

namespace PrineVia.Client
{
    /// <summary>
    /// Запрос на основе Shared Memory
    /// </summary>
    public class CarmaSMemRequest : CarmaRequest
    {
        //Имя сервера
        string serverName;
        //Имя точки подключения
        string pointName = "carma";
        //Часть адреса относящаяся к серверу
        string localUrl = string.Empty;

        //Smem request
        SMemRequest request = new SMemRequest(unsafeClient: false);
        /// <summary>
        /// Its Close does nothing, so a caller can close what GetRequestStream returned without
        /// losing the body; only CloseStream in GetResponseStream releases it.
        /// </summary>
        MemoryStreamUnclosable requestStream = new MemoryStreamUnclosable();
        //Тип передаваемых данных
        string contentType = "application/json";
        //Тип запроса
        string method = "POST";

        public override string ContentType
        {
            get
            {
                return contentType;
            }
            set
            {
                contentType = value;
            }
        }

        public override string Method
        {
            get
            {
                return method;
            }
            set
            {
                method = value;
            }
        }

        public CarmaSMemRequest(string url)
        {
            var protocolString = "smem://";
            // The whole URL is lower-cased here, so the local path reaches the server in lower
            // case.
            var urlParts = url.ToLowerInvariant().TrimStart(protocolString.ToCharArray()).Split('/');
            serverName = urlParts[0];
            if (urlParts.Length > 1)
                pointName = urlParts[1];
            if (urlParts.Length > 2)
                localUrl = string.Join("/", urlParts.Skip(2));

            request.Open(pointName);
        }

        public override Stream GetRequestStream()
        {
            return requestStream;
        }

        //Сервер smem собирает данные сам из нескольких пакетов
        public override Stream GetResponseStream()
        {
            requestStream.Seek(0, SeekOrigin.Begin);

            MemoryStream outStream = new MemoryStream();
            //Формируем заголовок
            string headers = string.Format(
                "{0} {1} HTTP/1.0\r\nContent-Length: {2}\r\nX-Client-Computer-Name: {3}\r\n\r\n",
                Method,
                "/" + localUrl, //Перезаписываем адрес
                requestStream.Length,
                Environment.MachineName
                );
        
            //перезаписываем заголовок
            var headersBuffer = Encoding.UTF8.GetBytes(headers);

            //собираем заголовок и тело запроса в один буфер
            List<byte> bufferStream = new List<byte>();
            // The header gives the body's byte count as Content-Length and "/" plus the local path
            // as the target, e.g. a 10-byte body for path a/b yields "POST /a/b HTTP/1.0" with
            // Content-Length: 10.
            bufferStream.AddRange(headersBuffer);
            bufferStream.AddRange(requestStream.ToArray());

            requestStream.CloseStream();

            //отправляем данные
            byte[] responseBuffer = request.Send(bufferStream.ToArray(), waitResult: true);

            //Извлекаем полученные заголовки
            var responseStr = Encoding.UTF8.GetString(responseBuffer.Take((responseBuffer.Length < 256) ? responseBuffer.Length : 256).ToArray());
            // Only the first 256 bytes of the reply are decoded, so the blank line ending the
            // reply header has to fall within them.
            var headersEnd = responseStr.IndexOf("\r\n\r\n");
            string responseHeaders = responseStr.Substring(0, headersEnd);

            //Проверяем content-length
            Convert.ToInt32(
                responseHeaders.Split('\r', '\n').ToList().Find(p => p.StartsWith("Content-Length")).Split(':')[1]
                );

            //смещение на тело ответа
            int headersLen = Encoding.UTF8.GetByteCount(responseHeaders + "\r\n\r\n");

            //добавляем остаток прочитанного пакета
            outStream.Write(responseBuffer, headersLen, responseBuffer.Length - headersLen);
            outStream.Seek(0, SeekOrigin.Begin);

            return outStream;
        }

    }
}
