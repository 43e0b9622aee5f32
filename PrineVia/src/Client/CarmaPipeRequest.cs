using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.IO.Pipes;
using System.Security.Principal;

namespace PrineVia.Client
{
    /// <summary>
    /// Запрос на основе Named Pipes
    /// </summary>
    public class CarmaPipeRequest : CarmaRequest
    {
        //Таймаут подключения к серверу
        int connectTimeout = 4000;
        //Имя pipe
        string pipeName = "carma";
        //Имя сервера
        string serverName = ".";
        //Часть адреса относящаяся к серверу
        string localUrl = string.Empty;
        //Размер буфера для чтения по умолчанию
        int ioBufferSize = 32768;
        //Список заголовков
        const string headerFromat = "{0} {1} HTTP/1.0\r\nContent-Length: {2}\r\nX-Client-Computer-Name: {3}\r\n\r\n";

        NamedPipeClientStream pipeClient;
        //Запрос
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

        public CarmaPipeRequest(string url)
        {
            var protocolString = "pipe://";
            var lowerUrl = url.ToLowerInvariant();
            // The scheme, server and pipe names ignore case; the local path keeps its case.
            if (lowerUrl.StartsWith(protocolString))
                url = url.Substring(protocolString.Length);
            var urlParts = url.Split('/');
            serverName = urlParts[0].ToLowerInvariant();
            if (urlParts.Length > 1)
                pipeName = urlParts[1].ToLowerInvariant();
            if (urlParts.Length > 2)
                localUrl = string.Join("/", urlParts.Skip(2));
            
            //Устанавливаем подключение
            if (serverName == "localhost")
                serverName = ".";

            // The connection is opened in the constructor. If the server does not answer within
            // connectTimeout (4000 ms), Connect throws TimeoutException.
            pipeClient = new NamedPipeClientStream(serverName, pipeName, PipeDirection.InOut, PipeOptions.Asynchronous, TokenImpersonationLevel.None);
            pipeClient.Connect(connectTimeout);
        }

        public override Stream GetRequestStream()
        {
            return requestStream;
        }

        /// <summary>
        /// Sends an HTTP/1.0-style header followed by the buffered body, then reads the whole
        /// response into memory and closes the pipe before returning.
        /// </summary>
        public override Stream GetResponseStream()
        {
            requestStream.Seek(0, SeekOrigin.Begin);
            //Формируем заголовок
            string headers = string.Format(
                headerFromat,
                Method,
                "/" + localUrl, //Перезаписываем адрес
                requestStream.Length,
                Environment.MachineName
                );
            //перезаписываем заголовок
            var buffer = Encoding.UTF8.GetBytes(headers);

            //отправляем данные
            pipeClient.Write(buffer, 0, buffer.Length);
            // The seek to 0 above is required, because after the caller's writes the position is
            // at the end and nothing would be copied.
            requestStream.CopyTo(pipeClient, ioBufferSize);
            //закрываем запрос, что бы не клал сервер
            requestStream.CloseStream();           

            // Reads go on until the complete header block, ending with an empty line, is in the
            // buffer; the server may send it in several parts.
            byte[] receivedData = new byte[ioBufferSize];
            //читаем первую порцию с запасом, что бы проверить что в заголовке
            int bytesRead = pipeClient.Read(receivedData, 0, ioBufferSize);
            int partRead = bytesRead;
            while (partRead > 0 && bytesRead < ioBufferSize && Encoding.UTF8.GetString(receivedData, 0, bytesRead).IndexOf("\r\n\r\n") == -1)
            {
                partRead = pipeClient.Read(receivedData, bytesRead, ioBufferSize - bytesRead);
                bytesRead += partRead;
            }

            //Извлекаем полученные заголовки
            var responseStr = Encoding.UTF8.GetString(receivedData);
            var headersEnd = responseStr.IndexOf("\r\n\r\n");
            string responseHeaders = responseStr.Substring(0, headersEnd);
            //Ищем content-length
            int contentLenth = Convert.ToInt32(
                responseHeaders.Split('\r', '\n').ToList().Find(p => p.StartsWith("Content-Length")).Split(':')[1]
                );
            //длина заголовка
            int headersLen = Encoding.UTF8.GetByteCount(responseHeaders) + 4;
            // headersLen counts the header text plus the 4 bytes of "\r\n\r\n". Example: with 60
            // header bytes and 100 bytes read, 36 body bytes are copied.
            MemoryStream mStream = new MemoryStream();
            //добавляем остаток прочитанного пакета
            mStream.Write(receivedData, headersLen, bytesRead - headersLen);
            // Reading stops once Content-Length bytes are collected or the server closes the pipe
            // (Read returns 0).
            while (mStream.Length < contentLenth && bytesRead != 0)
            {
                bytesRead = pipeClient.Read(receivedData, 0, ioBufferSize);
                mStream.Write(receivedData, 0, bytesRead);
            }

            //закрываем соединение с сервером
            pipeClient.Close();
            // The caller gets a stream positioned at the start of the body, with no headers.
            mStream.Seek(0, SeekOrigin.Begin);
            return mStream;
        }
    }

    /// <summary>
    /// Close does nothing, so a caller that disposes the request stream, for example with using,
    /// does not discard the buffered body before it is sent. CloseStream releases it for real.
    /// </summary>
    public class MemoryStreamUnclosable : MemoryStream
    {
        public override void Close()
        {
        }

        public void CloseStream()
        {
            base.Close();
        }
    }
}
