/*
 * Runs a request/reply exchange with a service over shared memory. Open first asks the service's
 * main point, the given name plus _smem_main, for a per-client point name. It then maps that point
 * and opens its two mutexes. Send splits the request into chunks of at most MaxBufferSize bytes
 * and writes each one through SMemMessage. Once the last chunk is answered with Response, Receive
 * collects the reply chunk by chunk.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Linq;
using System.Text;
using System.Threading;

namespace PrineVia.Client
{
    /// <summary>
    /// Взаимодействие с сервером через SharedMemory
    /// </summary>
    public class SMemRequest
    {
        public MemoryMappedFile mmf;
        public MemoryMappedViewStream mmfvs;
        Mutex mutex;
        Mutex clientMutex;
        private readonly bool UnsafeClient;

        public string ConnectionPointName;

        public SMemRequest(bool unsafeClient = false)
        {
            this.UnsafeClient = unsafeClient;
        }

        /// <summary>
        /// Sends a single zero byte on a temporary connection, decodes the UTF-16 reply as the name
        /// of the point to use, and also stores it in ConnectionPointName.
        /// </summary>
        string GetConnectionPoint(string mainPointName)
        {
            var start = new SMemRequest();
            start._Open(mainPointName + "_smem_main");
            var reply = start.Send(null, true);
            return ConnectionPointName = Encoding.Unicode.GetString(reply);
        }
        /// <summary>
        /// Открыть соединение по имени
        /// </summary>
        public void Open(string name)
        {
            var connectionPoint = GetConnectionPoint(name);
            _Open(connectionPoint);
        }

        protected void _Open(string name)
        {
            mmf = MemoryMappedFile.OpenExisting(name);
            mmfvs = mmf.CreateViewStream();

            mutex = Mutex.OpenExisting(name + "_io_mutex");
            clientMutex = Mutex.OpenExisting(name + "_client_mutex");
        }
        /// <summary>
        /// Отправелние сообщения в сервис
        /// </summary>
        /// <param name="dataBytes">Сообщение</param>
        public byte[] Send(byte[] dataBytes, bool waitResult = true)
        {
            // The client mutex allows only one Send at a time on the point, unless the instance
            // was built with unsafeClient.
            if (!UnsafeClient)
                clientMutex.WaitOne();

            byte[] result = null;
            SMemMessage message = new SMemMessage(mmfvs, mutex);
            message.status = MsgStatus.Ready;
            message.type = MsgType.WaitResult;
            message.side = 1;

            // A null payload becomes one zero byte; an empty non-null array makes the loop send
            // nothing, so Send returns null.
            using (MemoryStream ms = new MemoryStream(dataBytes ?? new byte[1]))
            {
                byte[] buffer = new byte[SMemMessage.MaxBufferSize];
                int readCount = 0;
                while ((readCount = ms.Read(buffer, 0, buffer.Length)) > 0)
                {
                    message.data = buffer.Take(readCount).ToArray();
                    // Only the last chunk is marked End and gets the handler, so Receive starts
                    // after the final Write; for 2,621,440 bytes, the chunks are 1,048,576,
                    // 1,048,576 and 524,288 bytes, and the third carries End.
                    if (ms.Position == ms.Length)
                    {
                        message.mode = MsgTransmission.End;
                        message.ResponseReceived += new SMemMessage.ResponseReceivedEvent((m) => result = Receive());
                    }

                    message.Write();
                }
            }
            if (!UnsafeClient)
                clientMutex.ReleaseMutex();

            return result;
        }

        byte[] Receive()
        {
            List<byte> byteList = new List<byte>();

            var lastMessage = new SMemMessage(mmfvs, mutex);
            lastMessage.Read();
            byteList.AddRange(lastMessage.data);

            // Polls for status Ready and reads each further chunk; each Read sets Ok so the
            // service can write the next one, until a chunk marked End arrives.
            while (lastMessage.mode != MsgTransmission.End)
            {
                mutex.WaitOne();
                if (SMemMessage.GetStatus(mmfvs) == MsgStatus.Ready)
                {
                    mutex.ReleaseMutex();
                    lastMessage.Read();
                    byteList.AddRange(lastMessage.data);
                }
                else
                {
                    mutex.ReleaseMutex();
                }
            }

            return byteList.ToArray();
        }

    }
}
