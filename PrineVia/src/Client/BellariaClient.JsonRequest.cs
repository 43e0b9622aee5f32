/*
 * Sends an object as a JSON request body to the class's url with its accessToken, reads the whole
 * reply and deserializes it with the shared jsonSerializer, then turns a nonzero errorCode into
 * exceptions.
 */
using System;
using System.Web;
using System.Net.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.IO;
using System.Web.Script.Serialization;

namespace PrineVia.Client
{
    public partial class BellariaClient
    {
        /// <summary>
        /// Returns the deserialized reply, a dictionary for a JSON object, which callers index by
        /// field name.
        /// </summary>
        protected object RequestJson(object obj)
        {
            //将对象转换为json字符串示例
            CarmaRequest wr = CarmaRequest.Create(url, accessToken);

            //请求发布
            try
            {
                // Disposing the writer closes the request stream, which must happen before the
                // response is read. Only failures while writing are wrapped as
                // BellariaServiceException.
                using (StreamWriter requestWriter = new StreamWriter(wr.GetRequestStream()))
                {
                    string databuf = jsonSerializer.Serialize(obj);
                    requestWriter.Write(databuf);
                }
            }
            catch (Exception e)
            {
                // Only the message is kept; the inner exception is not attached.
                throw new BellariaServiceException(e.Message);
            }

            //接收响应
            string respstr;
            // Errors while getting or reading the response are not wrapped.
            using (StreamReader responseReader = new StreamReader(wr.GetResponseStream()))
            {
                respstr = responseReader.ReadToEnd();
            }

            //将结果转换对象示例
            dynamic result = jsonSerializer.Deserialize<object>(respstr);

            // Zero means success; a reply without errorCode makes this indexer throw.
            if (result["errorCode"] != 0)
            {
                // The certificate-lookup code raises NeedCertException with the reply's
                // needCertId; other codes use errorMessage.
                if (result["errorCode"] == BellariaServiceException.BELLARIA_E_FINDCERT)
                {
                    throw new NeedCertException(result["needCertId"]);
                }
                throw new BellariaServiceException(result["errorMessage"]);
            }

            return result;

        }

    }
}
