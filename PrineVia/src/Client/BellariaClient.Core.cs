/*
 * Keeps the connection settings for a client of a service reached by URL and builds the request
 * objects sent to it. The constructors chain: the parameterless one sets the two default stores
 * and a JSON serializer with an expando converter, the url overload then sets the address, and the
 * init-string overload parses settings last. Parsing can replace the url from a SERVER key and
 * fills in CLIENT_ID, then GetLocalhostUrl may swap a local address for one read from service
 * registration and take its access token. GetRequestObj packs the stores, init string and client
 * id into a dynamic payload.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Security;
using System.Security.Cryptography;
using Microsoft.CSharp;
using System.Windows.Forms;
using System.Dynamic;
using System.Web.Script;
using System.Web.Script.Serialization;
using System.Net.NetworkInformation;
using System.Reflection;
using PrineVia.Client;

namespace PrineVia.Client
{
    public partial class BellariaClient
    {
        public const string DefaultUrl = "http://127.0.0.1:8080";
        public const string MinimumRequiredVersion = "56.0.96";

        string url = DefaultUrl;
        string extInitParams = String.Empty;
        List<CarmaStoreNameAddress> currentStores;
        /// <summary>
        /// 4 * 1024 * 1024 is 4,194,304 bytes.
        /// </summary>
        public int StreamBufferSize = 4 * 1024 * 1024;
        /// <summary>
        /// A new GUID per instance; ParseInitString uses it for CLIENT_ID when that key is missing
        /// or empty.
        /// </summary>
        public string ClientId = "CarmaClient[.Net]_" + System.Guid.NewGuid().ToString();
        string accessToken = String.Empty;
        JavaScriptSerializer jsonSerializer;

        public static bool IsMono()
        {
            return (Type.GetType("Mono.Runtime") != null);
        }

        public static string[] ResultArrayToStringArray(dynamic array)
        {
            // Each element goes through ToString, so a null element throws.
            return ((object[])ResultArrayToObjectArray(array)).Select(o => o.ToString()).ToArray();
        }

        public static object[] ResultArrayToObjectArray(dynamic array)
        {
            // On Mono the dynamic result is converted with ToArray before the cast; on other
            // runtimes it is cast to object[] directly.
            if (IsMono())
                return ((object[])array.ToArray());
            else
                return (object[])array;
        }

        private static byte[] StreamToByteArray(Stream source)
        {
            // The source stream is disposed here, so callers must not use it after this call.
            using (source)
            using (var target = new MemoryStream())
            {
                source.CopyTo(target);
                return target.ToArray();
            }
        }

        public BellariaClient(string url, string extInitParams)
            : this(url)
        {
            this.extInitParams = extInitParams;
            // Runs after this(url) has stored the url argument, so a SERVER key in the init string
            // overrides it.
            ParseInitString(extInitParams);
        }

        public BellariaClient(string url)
            : this()
        {
            this.url = url;
        }

        public BellariaClient()
        {
            // Same two defaults that SetStores rebuilds before it adds stores.
            currentStores = new List<CarmaStoreNameAddress>() {
                                 new CarmaStoreNameAddress() { location = "sscu", address = "", name = "MY" },
                                 new CarmaStoreNameAddress() { location = "sslm", address = "", name = "MY" }
                             };
            jsonSerializer = new JavaScriptSerializer();
            jsonSerializer.RegisterConverters(new[] { new ExpandoJSONConverter() });
        }


        public List<CarmaStoreNameAddress> CurrentStores
        {
            get
            {
                return currentStores;
            }
        }

        public string UrlAddress
        {
            get 
            { 
                return url; 
            }
            // Setting the address here does not run the localhost lookup that ParseInitString
            // triggers.
            set 
            { 
                url = value; 
            }
        }

        public string InitString
        {
            get
            {
                return extInitParams;
            }
            set
            {
                extInitParams = value;
                // ParseInitString rewrites extInitParams into its normalized form, so a non-empty
                // value may read back different from what was set.
                ParseInitString(value);
            }
        }

        public void GetLocalhostUrl()
        {
            var protocol = string.Empty;
            var hostAndPath = string.Empty;
            var host = string.Empty;
            var subpath = string.Empty;
            if (url.Contains("://"))
            {
                protocol = url.Split(new[] { ':' })[0];
                hostAndPath = url.Substring(protocol.Length + 3);
                if (hostAndPath.Contains(@"/"))
                {
                    host = hostAndPath.Split(new[] { '/' })[0];
                    subpath = hostAndPath.Substring(host.Length);
                }
                else
                {
                    host = hostAndPath;
                    subpath = "/";
                }
            }

            // A url without "://" leaves hostAndPath empty, so the lookup still runs, with
            // protocol "http" and an empty subpath.
            if ((string.IsNullOrEmpty(hostAndPath)) ||
                (host == "localhost") ||
                (host == "127.0.0.1"))
            {
                if (string.IsNullOrEmpty(protocol))
                {
                    protocol = "http";
                }
                try
                {
                    // If the lookup throws, url and accessToken keep their old values.
                    ConnectionPointInfo cpi = ServiceRegInfo.Load("carma").GetConnectionPoint(protocol);
                    if (cpi != null)
                    {
                        // The registered address gets the original subpath, so "/api" from the
                        // example above survives.
                        url = cpi.url.Replace("://localhost", "://127.0.0.1") + subpath;
                        accessToken = cpi.accessToken;
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// sets the stores accessed by CarmaClient.
        /// </summary>
        /// <param name="additionalStores">stores that are added to the default stores MY_USER and MY_MACHINE. Stores without a name are skipped.</param>
        public void SetStores(CarmaStoreNameAddress[] additionalStores)
        {
            // Rebuilding from the defaults means repeated calls replace the extra stores instead
            // of adding to them.
            currentStores = new List<CarmaStoreNameAddress>() {
                                 new CarmaStoreNameAddress() { location = "sscu", address = "", name = "MY" },
                                 new CarmaStoreNameAddress() { location = "sslm", address = "", name = "MY" }
                             };

            foreach (CarmaStoreNameAddress csna in additionalStores)
            {
                if (csna.name != null)
                {
                    if (csna.address == null)
                    {
                        // Blank fields are filled on the caller's own objects, which are then kept
                        // in currentStores.
                        csna.address = String.Empty;
                    }
                    if (csna.location == null)
                    {
                        csna.location = String.Empty;
                    }
                    currentStores.Add(csna);
                }
            }
        }

        private bool PropertyIsNull(dynamic d, string propertyName)
        {
            Type type = d.GetType();
            // The name must match exactly, case included. A missing property counts as null.
            var property = type.GetProperties().FirstOrDefault(p => p.Name.Equals(propertyName));
            return (property == null) || (property.GetValue(d, null) == null);
        }

        private void ParseInitString(string initStr)
        {
            if (string.IsNullOrEmpty(initStr))
            {
                GetLocalhostUrl();
                return;
            }
            try
            {
                if (initStr[initStr.Length - 1] != ';')
                {
                    initStr += ";";
                }
                string[] tkns = initStr.Split(new[] { ';' });

                Dictionary<string, string> dict = new Dictionary<string, string>();

                foreach (string t in tkns)
                {
                    if (!string.IsNullOrEmpty(t))
                    {
                        // Splits only at the first '=', so values may contain '='. A token without
                        // '=' makes tknkv[1] throw, and so does a duplicate key at dict.Add. The
                        // catch then drops the rest of the parse, but a SERVER url set earlier
                        // stays.
                        string[] tknkv = t.Split(new[] { '=' }, 2);
                        string key = tknkv[0];
                        string val = tknkv[1];
                        if (key == "SERVER")
                        {
                            // Only the url loses its surrounding quotes. The value stored in dict
                            // keeps them.
                            url = val.Trim(new[] { '"' });
                        }
                        if ((key == "CLIENT_ID") && (string.IsNullOrEmpty(val)))
                        {
                            val = ClientId;
                        }

                        dict.Add(key, val);
                    }
                }
                if (!dict.ContainsKey("CLIENT_ID"))
                {
                    dict.Add("CLIENT_ID", ClientId);
                }

                extInitParams = string.Join(";", dict.Select(p => p.Key + "=" + p.Value).ToArray());

                // Runs after SERVER has been applied, so a local server address can still be
                // replaced from registration.
                GetLocalhostUrl();
            }
            catch (Exception)
            {
            }
        }

        internal dynamic GetRequestObj(caMode mode, bool streamed = false)
        {
            dynamic reqObj = new System.Dynamic.ExpandoObject();
            reqObj.mode = mode;
            // An array snapshot, so later SetStores calls don't change requests that were already
            // built.
            reqObj.currentStores = currentStores.ToArray();
            reqObj.extInitParams = extInitParams ?? String.Empty;
            reqObj.clientId = ClientId;
            if (streamed)
            {
                // Streamed requests start at stream id 0 with the final-chunk flag cleared.
                reqObj.streamId = 0;
                reqObj.streamFinalChunk = false;
            }
            return reqObj;
        }

        internal ExpandoObject GetRequestObjStream(caMode mode)
        {
            return GetRequestObj(mode, true);
        }
    }
}
