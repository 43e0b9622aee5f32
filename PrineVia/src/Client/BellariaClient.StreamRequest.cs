/*
 * Uploads a seekable stream to the service in chunks and can receive a data stream back. Each
 * request body is the serialized request object, a zero byte, then up to StreamBufferSize bytes of
 * input. Each reply is read up to its first zero byte as a JSON header. A non-final reply gives a
 * streamId that is copied onto the object for the next chunk, while the final reply's trailing
 * bytes and still-open response become a ResponseDataStream.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.IO;
using System.Web.Script.Serialization;
using System.Security.Principal;

namespace PrineVia.Client
{
    public partial class BellariaClient
    {
        /// <summary>
        /// The method changes obj as it runs: the fileDataSize, streamFinalChunk and streamId it
        /// sets carry into later requests.
        /// </summary>
        protected dynamic RequestJsonBinStream(dynamic obj, Stream inStream, out Stream outStream)
        {
            outStream = null;

            dynamic responseObj;

            byte[] buffer = new byte[StreamBufferSize];

            int readBytes = 0;


            // An empty input still sends one request, because Read returns 0 and Position equals
            // Length, so that single chunk is marked final.
            do
            {
                readBytes = inStream.Read(buffer, 0, StreamBufferSize);

                obj.fileDataSize = readBytes;

                // The input must expose Position and Length, which seekable streams do.
                if (inStream.Position == inStream.Length)
                {
                    obj.streamFinalChunk = true;
                }

                CarmaRequest request = CarmaRequest.Create(url, accessToken);

                using (BinaryWriter requestWriter = new BinaryWriter(request.GetRequestStream()))
                {
                    string serializedJSON = jsonSerializer.Serialize(obj);
                    requestWriter.Write(Encoding.UTF8.GetBytes(serializedJSON));
                    requestWriter.Write('\0');

                    requestWriter.Write(buffer, 0, readBytes);
                }

                Stream responseStream = request.GetResponseStream();
                List<byte> headerData = new List<byte>();

                long extraData = -1;
                byte[] responseBuffer = new byte[512];                
                byte[] extraDataBytes = new byte[0];

                while ((readBytes = responseStream.Read(responseBuffer, 0, responseBuffer.Length)) > 0)
                {
                    // For example, if 100 bytes are read and the first zero is at index 40, bytes
                    // 0–39 join the header and the 59 bytes at 41–99 are kept as the start of the
                    // data payload.
                    int zeroSinglePos = Array.IndexOf<Byte>(responseBuffer, 0, 0, readBytes);
                    if (zeroSinglePos > -1)
                    {
                        extraDataBytes = responseBuffer.Skip(zeroSinglePos + 1).Take(readBytes - zeroSinglePos - 1).ToArray();

                        headerData.AddRange(responseBuffer.Take(zeroSinglePos));
                        // extraData becomes non-negative only when a terminator was found, and it
                        // stays -1 if the reply ended without one.
                        extraData = headerData.Count;
                        break;
                    }
                    else
                    {
                        headerData.AddRange(responseBuffer.Take(readBytes));
                    }

                    responseBuffer = new byte[512];
                }

                string responseJSON = Encoding.UTF8.GetString(headerData.ToArray());

                responseObj = jsonSerializer.Deserialize<dynamic>(responseJSON);

                // Only a final reply carrying data keeps its response open, for ResponseDataStream;
                // every other response is released here so that its connection is freed.
                if (responseObj["errorCode"] != 0 || !obj.streamFinalChunk || extraData == -1)
                    responseStream.Dispose();

                if (responseObj["errorCode"] != 0)
                {
                    if (responseObj["errorCode"] == BellariaServiceException.BELLARIA_E_FINDCERT)
                    {
                        throw new NeedCertException(responseObj["needCertId"]);
                    }
                    else
                    {
                        throw new BellariaServiceException(responseObj["errorMessage"]);
                    }
                }


                if (!obj.streamFinalChunk)
                {
                    // The streamId links the next chunk to this upload, and it is read only from
                    // non-final replies.
                    obj.streamId = responseObj["streamId"];
                }
                else if (extraData > -1)
                {
                    long fileDataSize = Convert.ToInt64(responseObj["fileDataSize"]);

                    outStream = new ResponseDataStream(responseStream, fileDataSize, extraDataBytes);
                }
            } while (inStream.Position != inStream.Length);


            // Returns the header of the last reply, which is the one for the final chunk.
            return responseObj;
        }

        public bool PingService(bool checkVersion, out string error)
        {
            dynamic obj = GetRequestObj(caMode.mode_testconn, false);

            error = string.Empty;
            // A failure of the request or of CheckVersion becomes false, with the exception
            // message in error. True means both succeeded, or the request succeeded and the
            // version check was skipped.
            try
            {
                RequestJson(obj);

                if (checkVersion)
                {
                    try
                    {
                        CheckVersion();
                    }
                    catch (Exception ex)
                    {
                        error = ex.Message;
                        return false;
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return false;
            }
        }
    }

 }
