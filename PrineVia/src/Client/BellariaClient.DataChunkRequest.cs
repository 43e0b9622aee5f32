/*
 * Sends requests to the service at url with accessToken, each body being the UTF-8 JSON of a
 * dynamic object, a zero byte, then optional binary data. RequestJsonBin parses the JSON reply and
 * turns a nonzero errorCode into an exception, while RequestDataChunk returns the raw reply bytes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Web.Script.Serialization;

namespace PrineVia.Client
{
    public partial class BellariaClient
    {
        protected object RequestJsonBin(dynamic obj, byte[] inFileData)
        {
            var request = CarmaRequest.Create(url, accessToken);
            if (inFileData != null && inFileData.Length > 0)
            {
                // The fileDataSize field is added only for a non-empty array, so a null or empty
                // payload sends JSON without it.
                obj.fileDataSize = inFileData.Length;
            }
            using (var writer = new BinaryWriter(request.GetRequestStream()))
            {
                string json = jsonSerializer.Serialize(obj);
                writer.Write(Encoding.UTF8.GetBytes(json));
                // BinaryWriter encodes this char as one zero byte, separating the JSON from the
                // binary data.
                writer.Write('\0');
                if (inFileData != null)
                {
                    writer.Write(inFileData);
                }
            }
            var data = "";
            using (var reader = new StreamReader(request.GetResponseStream()))
            {
                data = reader.ReadToEnd();
            }
            var ret = jsonSerializer.Deserialize<dynamic>(data);
            // Any nonzero errorCode means failure.
            if (ret["errorCode"] != 0)
            {
                if (ret["errorCode"] == BellariaServiceException.BELLARIA_E_FINDCERT)
                {
                    // A missing-certificate error carries needCertId to the caller.
                    throw new NeedCertException(ret["needCertId"]);
                }
                else
                {
                    throw new BellariaServiceException(ret["errorMessage"]);
                }
            }
            return ret;
        }

        public bool CanDo(string methodName)
        {
            // Reports every method name as supported.
            return true;
        }

        protected object RequestJsonBinStream(dynamic obj, Stream stream)
        {
            byte[] buf = null;
            // Delegates to the three-argument overload with a null buffer.
            return RequestJsonBinStream(obj, stream, ref buf);
        }


        protected byte[] RequestDataChunk(dynamic obj, byte[] dataChunk, int bytesCount)
        {
            var request = CarmaRequest.Create(url, accessToken);
            using (var writer = new BinaryWriter(request.GetRequestStream()))
            {
                string json = jsonSerializer.Serialize(obj);
                writer.Write(Encoding.UTF8.GetBytes(json));
                writer.Write('\0');
                // Only the first bytesCount bytes are sent, so a partly filled buffer can be
                // reused.
                writer.Write(dataChunk, 0, bytesCount);
            }
            byte[] response;
            using (var memoryStream = new MemoryStream())
            {
                using (var responseStream = request.GetResponseStream())
                    responseStream.CopyTo(memoryStream);
                // The reply is buffered whole and returned without an errorCode check.
                response = memoryStream.ToArray();
            }
            return response;
        }
    }
}
