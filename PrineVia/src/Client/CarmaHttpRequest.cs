/*
 * Implements CarmaRequest over HttpWebRequest. The constructor sets up a JSON POST request and
 * adds the Carma-Access-Token header only when a token is given. ContentType and Method read and
 * write the wrapped request directly, and the two stream methods return its request and response
 * streams.
 */
using System.Net;
using System.IO;

namespace PrineVia.Client
{
    /// <summary>
    /// Запрос на основе HTTP
    /// </summary>
    public class CarmaHttpRequest : CarmaRequest
    {
        private HttpWebRequest httpWebRequest;

        public CarmaHttpRequest(string url, string accessToken)
        {
            httpWebRequest = WebRequest.Create(url) as HttpWebRequest;
            this.ContentType = "application/json";
            this.Method = "POST";
            if (!string.IsNullOrEmpty(accessToken))
                httpWebRequest.Headers["Carma-Access-Token"] = accessToken;
        }

        public override string ContentType
        {
            get
            {
                return httpWebRequest.ContentType;
            }
            set
            {
                httpWebRequest.ContentType = value;
            }
        }

        public override string Method
        {
            get
            {
                return httpWebRequest.Method;
            }
            set
            {
                httpWebRequest.Method = value;
            }
        }

        public override Stream GetRequestStream()
        {
            return httpWebRequest.GetRequestStream();
        }

        public override Stream GetResponseStream()
        {
            // GetResponse sends the request, so the body must be fully written to the request
            // stream before this is called.
            return (httpWebRequest.GetResponse() as HttpWebResponse).GetResponseStream();
        }
    }
}
