/*
 * Uploads a stream in chunks of StreamBufferSize bytes, sending each through RequestDataChunk with
 * the same request object and parsing the JSON reply. Each non-final reply's streamId is stored on
 * that object for the next chunk. In the final reply, a zero byte may separate the JSON from
 * binary data that is copied into outData.
 */
using System;
using System.Linq;
using System.Text;
using System.Net.Sockets;
using System.IO;
using System.Web.Script.Serialization;
using System.Security.Cryptography;

namespace PrineVia.Client
{
    public partial class BellariaClient
    {

        internal dynamic RequestJsonBinStream(dynamic obj, Stream stream, ref byte[] outData, bool finalAfterStreamEnd = true)
        {
            dynamic result;
            byte[] buffer = new byte[StreamBufferSize];
            int readCount = 0;
            do
            {
                readCount = stream.Read(buffer, 0, StreamBufferSize);
                obj.fileDataSize = readCount;

                // The chunk is final when the read leaves the position at the end, so the last
                // non-empty read is flagged without needing a further empty read; the stream must
                // support Position and Length.
                if (stream.Position == stream.Length && finalAfterStreamEnd)
                {
                    obj.streamFinalChunk = true;
                }

                byte[] inData = RequestDataChunk(obj, buffer, readCount);

                int firstZeroByte = -1;
                if (obj.streamFinalChunk)
                {
                    firstZeroByte = Array.IndexOf<byte>(inData, 0);
                }

                string inputJson = null;

                if (firstZeroByte > -1)
                {
                    inputJson = Encoding.UTF8.GetString(inData.Take(firstZeroByte).ToArray());
                }
                else
                {
                    inputJson = Encoding.UTF8.GetString(inData);
                }

                result = jsonSerializer.Deserialize<dynamic>(inputJson);

                // The certificate-missing code becomes NeedCertException carrying needCertId; any
                // other nonzero code becomes BellariaServiceException with the server's message.
                if (result["errorCode"] != 0)
                {
                    if (result["errorCode"] == BellariaServiceException.BELLARIA_E_FINDCERT)
                    {
                        throw new NeedCertException(result["needCertId"].ToString());
                    }
                    else
                    {
                        throw new BellariaServiceException(result["errorMessage"].ToString());
                    }
                }
                else
                {
                    if (!obj.streamFinalChunk)
                    {
                        obj.streamId = result["streamId"];
                    }
                    else
                    {
                        if (firstZeroByte > -1)
                        {
                            long chunkSize = Convert.ToInt64(result["fileDataSize"].ToString());

                            // The payload starts one byte after the separator, e.g. a 100-byte
                            // reply with the zero at index 40 leaves 59 bytes, so fileDataSize
                            // must be 0 to 59.
                            long available = (long)inData.Length - firstZeroByte - 1;
                            if (chunkSize < 0 || chunkSize > available)
                            {
                                throw new BellariaServiceException("Reply fileDataSize does not match the received data.");
                            }

                            outData = new byte[chunkSize];
                            Array.Copy(inData, firstZeroByte + 1, outData, 0, chunkSize);
                        }
                    }
                }

            }
            while (stream.Position != stream.Length);

            // Only the last reply is returned; earlier replies serve just to pass streamId along.
            return result;
        }
    }
}
