/*
 * Describes the connection points a service publishes (protocol, URL, description, access token)
 * and reads that description as UTF-8 JSON from a named memory-mapped file. Load tries the Global\
 * name first and the Local\ name only when the global one is not found. GetConnectionPoint then
 * picks a point by protocol.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Web.Script.Serialization;

namespace PrineVia.Client
{
    /// <summary>
    /// One entry of connectionPoints; JavaScriptSerializer fills it through the public setters.
    /// </summary>
    public class ConnectionPointInfo
    {
        String _protocol;
        public String protocol
        {
            get { return _protocol; }
            set
            {
                _protocol = value;
            }
        }

        String _url;

        public String url
        {
            get { return _url; }
            set
            {
                _url = value;
            }
        }

        string _description;
        public string description
        {
            get { return _description; }
            set
            {
                _description = value;
            }
        }
        string _accessToken;
        public string accessToken
        {
            get { return _accessToken; }
            set
            {
                _accessToken = value;
            }
        }
    }

    public class ServiceRegInfo
    {
        /// <summary>
        /// version starts at 1 and is replaced when the JSON contains a version value.
        /// </summary>
        public ServiceRegInfo()
        {
            version = 1;
        }

        static JavaScriptSerializer jsonSerializer = new JavaScriptSerializer();

        //максимальный размер буфера объекта памяти сервиса
        const int MMF_OBJECT_SIZE = 65536;

        //Точки подключения
        public List<ConnectionPointInfo> connectionPoints { get; set; }

        public int version { get; set; }

        public ConnectionPointInfo GetConnectionPoint(string protocol)
        {
            // Uses exact, case-sensitive equality and returns the first match or null; throws if
            // connectionPoints was never set.
            return connectionPoints.Find(p => p.protocol == protocol);
        }

        public static ServiceRegInfo Deserialize(byte[] dataBytes)
        {
            // Zero bytes at the end of the fixed-size buffer are removed before parsing, since the
            // buffer is larger than the JSON it holds.
            var jsonString = Encoding.UTF8.GetString(dataBytes).TrimEnd('\0');
            return jsonSerializer.Deserialize<ServiceRegInfo>(jsonString);
        }

        public static ServiceRegInfo Load(string mmfObjectName)
        {
            var mmfGlobalFullPath = @"Global\" + mmfObjectName;
            var mmfLocalFullPath = @"Local\" + mmfObjectName;
            try
            {
                return _Load(mmfGlobalFullPath);

            }
            catch (FileNotFoundException)
            {
                // Only FileNotFoundException, which OpenExisting throws for a missing name, leads
                // to the Local\ attempt; any other error propagates.
                return _Load(mmfLocalFullPath);
            }
        }

        /// <summary>
        /// Always reads exactly MMF_OBJECT_SIZE (65536) bytes, so the mapping must be at least that
        /// large. Zero bytes after the JSON are trimmed by Deserialize.
        /// </summary>
        private static ServiceRegInfo _Load(string mmfObjectFullPath)
        {
            using (var mmf = MemoryMappedFile.OpenExisting(mmfObjectFullPath))
            {
                using (var mmfStream = mmf.CreateViewStream(0, MMF_OBJECT_SIZE))
                {
                    var dataBytes = new byte[MMF_OBJECT_SIZE];
                    mmfStream.Read(dataBytes, 0, MMF_OBJECT_SIZE);
                    return Deserialize(dataBytes);
                }
            }
        }
    }
}
