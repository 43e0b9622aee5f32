// Stand-in for the crypto service's HTTP listener (127.0.0.1 only) and named-pipe listener.
// Under Mono a named pipe is the Unix socket <temp>/CoreFxPipe_<name>, which NamedPipeServerStream serves.
using System;
using System.IO;
using System.IO.Pipes;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace CryptoService
{
    /// <summary>An HTTP/1.x request, read far enough for the service: method, path and body.</summary>
    class RawRequest
    {
        public string Method;
        public string Path;
        public byte[] Body;

        // Reads the header block and a Content-Length (or chunked) body; onContinue answers "Expect: 100-continue".
        public static RawRequest Read(Stream stream, Action onContinue)
        {
            var header = new MemoryStream();
            while (true)
            {
                int b = stream.ReadByte();
                if (b < 0) return null;
                header.WriteByte((byte)b);
                var h = header.GetBuffer();
                long n = header.Length;
                if (n >= 4 && h[n - 4] == '\r' && h[n - 3] == '\n' && h[n - 2] == '\r' && h[n - 1] == '\n')
                    break;
            }
            var lines = Encoding.UTF8.GetString(header.ToArray()).Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
            var first = lines[0].Split(' ');
            var request = new RawRequest { Method = first[0], Path = first.Length > 1 ? first[1] : "/" };
            long length = 0;
            bool chunked = false;
            foreach (var line in lines)
            {
                int colon = line.IndexOf(':');
                if (colon < 0) continue;
                var name = line.Substring(0, colon).Trim().ToLowerInvariant();
                var value = line.Substring(colon + 1).Trim();
                if (name == "content-length") length = long.Parse(value);
                else if (name == "transfer-encoding") chunked = value.ToLowerInvariant().Contains("chunked");
                else if (name == "expect" && onContinue != null) onContinue();
            }
            var body = new MemoryStream();
            if (chunked)
            {
                while (true)
                {
                    var size = Convert.ToInt64(ReadLine(stream).Split(';')[0].Trim(), 16);
                    if (size == 0) { ReadLine(stream); break; }
                    Copy(stream, body, size);
                    ReadLine(stream);
                }
            }
            else
                Copy(stream, body, length);
            request.Body = body.ToArray();
            return request;
        }

        static string ReadLine(Stream stream)
        {
            var sb = new StringBuilder();
            int b;
            while ((b = stream.ReadByte()) >= 0 && b != '\n')
                if (b != '\r') sb.Append((char)b);
            return sb.ToString();
        }

        static void Copy(Stream from, Stream to, long count)
        {
            var buffer = new byte[65536];
            while (count > 0)
            {
                int n = from.Read(buffer, 0, (int)Math.Min(buffer.Length, count));
                if (n <= 0) throw new EndOfStreamException();
                to.Write(buffer, 0, n);
                count -= n;
            }
        }

        // Header block and body in one write, so the pipe client's first read holds the whole header.
        public static void WriteResponse(Stream stream, string version, int status, string reason, byte[] body)
        {
            var head = Encoding.ASCII.GetBytes(string.Format("{0} {1} {2}\r\nContent-Type: application/json\r\nContent-Length: {3}\r\nConnection: close\r\n\r\n",
                version, status, reason, body.Length));
            var all = new byte[head.Length + body.Length];
            head.CopyTo(all, 0);
            body.CopyTo(all, head.Length);
            stream.Write(all, 0, all.Length);
            stream.Flush();
        }
    }

    /// <summary>HTTP on 127.0.0.1:port; one request per connection.</summary>
    class HttpServer
    {
        readonly TcpListener listener;
        readonly RequestHandler handler;

        public HttpServer(int port, RequestHandler handler)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            this.handler = handler;
        }

        public void Start()
        {
            listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    var client = listener.AcceptTcpClient();
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }) { IsBackground = true }.Start();
        }

        void Serve(TcpClient client)
        {
            using (client)
            using (var stream = client.GetStream())
            {
                try
                {
                    var continueBytes = Encoding.ASCII.GetBytes("HTTP/1.1 100 Continue\r\n\r\n");
                    var request = RawRequest.Read(stream, () => stream.Write(continueBytes, 0, continueBytes.Length));
                    if (request == null) return;
                    int status;
                    var body = handler.Handle(request.Method, request.Path, request.Body, out status);
                    RawRequest.WriteResponse(stream, "HTTP/1.1", status, status == 200 ? "OK" : "Error", body);
                }
                catch (Exception e)
                {
                    Console.WriteLine("HTTP: " + e.Message);
                }
            }
        }
    }

    /// <summary>The named pipe: the client's HTTP/1.0-style header and body, answered the same way.</summary>
    class PipeServer
    {
        readonly string pipeName;
        readonly RequestHandler handler;

        public PipeServer(string pipeName, RequestHandler handler)
        {
            this.pipeName = pipeName;
            this.handler = handler;
        }

        public void Start()
        {
            // A socket file left by a killed run would block the listener.
            var socketPath = Path.Combine(Path.GetTempPath(), "CoreFxPipe_" + pipeName);
            if (File.Exists(socketPath))
                File.Delete(socketPath);
            var next = NewInstance();
            new Thread(() =>
            {
                while (true)
                {
                    var current = next;
                    current.WaitForConnection();
                    // The next instance is open before the current one closes.
                    next = NewInstance();
                    new Thread(() => Serve(current)) { IsBackground = true }.Start();
                }
            }) { IsBackground = true }.Start();
        }

        NamedPipeServerStream NewInstance()
        {
            return new NamedPipeServerStream(pipeName, PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances,
                PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
        }

        void Serve(NamedPipeServerStream pipe)
        {
            using (pipe)
            {
                try
                {
                    var request = RawRequest.Read(pipe, null);
                    if (request == null) return;
                    int status;
                    var body = handler.Handle(request.Method, request.Path, request.Body, out status);
                    RawRequest.WriteResponse(pipe, "HTTP/1.0", status, status == 200 ? "OK" : "Error", body);
                }
                catch (Exception e)
                {
                    Console.WriteLine("Pipe: " + e.Message);
                }
            }
        }
    }
}
