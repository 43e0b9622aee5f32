// Stand-in for the crypto service's request processing: the JSON (+ \0 + data) requests of
// PrineVia's client (BellariaClient.GetRequestObj and its callers), streamed chunks, and errorCode replies.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Web.Script.Serialization;

namespace CryptoService
{
    /// <summary>A service error: errorCode and errorMessage in the reply.</summary>
    class ServiceError : Exception
    {
        public readonly int Code;
        public ServiceError(string message, int code = 1) : base(message) { Code = code; }
    }

    class RequestHandler
    {
        public const int NeedCert = 16104;
        // The version the client's CheckVersion needs at least.
        const string Version = "56.0.96";

        readonly CertStores stores;
        readonly Cms cms;
        readonly JavaScriptSerializer json = new JavaScriptSerializer { MaxJsonLength = int.MaxValue };
        readonly Dictionary<int, MemoryStream> streams = new Dictionary<int, MemoryStream>();
        int lastStreamId;

        public RequestHandler(CertStores stores)
        {
            this.stores = stores;
            cms = new Cms(stores);
        }

        // One request to its reply body, one at a time; status is the HTTP status (404 for a path other than "/",
        // 400 for a body that is not JSON).
        public byte[] Handle(string method, string path, byte[] body, out int status)
        {
            lock (this)
                return HandleOne(method, path, body, out status);
        }

        byte[] HandleOne(string method, string path, byte[] body, out int status)
        {
            status = 200;
            if (path.Split('?')[0].TrimEnd('/') != "")
            {
                status = 404;
                return Encoding.UTF8.GetBytes("{\"errorCode\":404,\"errorMessage\":\"Not found\"}");
            }
            if (method == "GET")
                return Encoding.UTF8.GetBytes(json.Serialize(new Dictionary<string, object> { { "errorCode", 0 }, { "carmaVersion", Version } }));
            int zero = Array.IndexOf(body, (byte)0);
            Dictionary<string, object> request;
            try
            {
                request = json.DeserializeObject(Encoding.UTF8.GetString(body, 0, zero < 0 ? body.Length : zero)) as Dictionary<string, object>;
                if (request == null) throw new ArgumentException("not a JSON object");
            }
            catch (Exception e)
            {
                status = 400;
                return Encoding.UTF8.GetBytes(json.Serialize(new Dictionary<string, object> { { "errorCode", 400 }, { "errorMessage", e.Message } }));
            }
            var data = zero < 0 ? new byte[0] : body.Skip(zero + 1).ToArray();
            var reply = new Dictionary<string, object> { { "errorCode", 0 } };
            byte[] outData = null;
            try
            {
                outData = Dispatch(request, data, reply);
            }
            catch (NeedCertException e)
            {
                reply = new Dictionary<string, object> { { "errorCode", NeedCert }, { "errorMessage", e.Message }, { "needCertId", e.CertId } };
            }
            catch (ServiceError e)
            {
                reply = new Dictionary<string, object> { { "errorCode", e.Code }, { "errorMessage", e.Message } };
            }
            catch (Exception e)
            {
                reply = new Dictionary<string, object> { { "errorCode", 1 }, { "errorMessage", e.Message } };
            }
            if (reply.ContainsKey("errorCode") && (int)reply["errorCode"] != 0)
                outData = null;
            if (outData == null)
                return Encoding.UTF8.GetBytes(json.Serialize(reply));
            reply["fileDataSize"] = outData.Length;
            var head = Encoding.UTF8.GetBytes(json.Serialize(reply));
            var result = new byte[head.Length + 1 + outData.Length];
            head.CopyTo(result, 0);
            outData.CopyTo(result, head.Length + 1);
            return result;
        }

        static string Str(Dictionary<string, object> r, string key)
        {
            object v;
            return r.TryGetValue(key, out v) && v != null ? v.ToString() : null;
        }

        static bool Bool(Dictionary<string, object> r, string key)
        {
            object v;
            return r.TryGetValue(key, out v) && v is bool && (bool)v;
        }

        static int Int(Dictionary<string, object> r, string key, int otherwise = 0)
        {
            object v;
            return r.TryGetValue(key, out v) && v != null ? Convert.ToInt32(v) : otherwise;
        }

        static byte[] Base64(Dictionary<string, object> r, string key)
        {
            var s = Str(r, key);
            return string.IsNullOrEmpty(s) ? null : Convert.FromBase64String(s);
        }

        // The first of the request's current stores: where added certificates go.
        static void FirstStore(Dictionary<string, object> r, out string location, out string name)
        {
            location = "sscu";
            name = "My";
            object v;
            if (r.TryGetValue("currentStores", out v) && v is IEnumerable)
                foreach (var s in ((IEnumerable)v).OfType<Dictionary<string, object>>())
                {
                    location = Str(s, "location") ?? location;
                    name = Str(s, "name") ?? name;
                    return;
                }
        }

        byte[] Dispatch(Dictionary<string, object> r, byte[] data, Dictionary<string, object> reply)
        {
            int mode = Int(r, "mode", -1);
            int dataSize = Int(r, "fileDataSize", data.Length);
            if (dataSize < data.Length)
                data = data.Take(dataSize).ToArray();
            switch (mode)
            {
                case 24: // PingService
                    return null;
                case 37: // EnumStores
                    reply["stores"] = stores.StoreNames(Str((Dictionary<string, object>)r["storeAddress"], "location"));
                    return null;
                case 38: // EnumCertificates
                    {
                        var address = (Dictionary<string, object>)r["storeAddress"];
                        reply["certificates"] = stores.InStore(Str(address, "location"), Str(address, "name")).Select(e => e.CertId).Distinct().ToArray();
                        return null;
                    }
                case 34: // GetCertInfo
                    {
                        var entry = stores.Find(Str(r, "senderCertId"));
                        reply["certInfo"] = stores.CertInfo(entry.Cert, Bool(r, "needExtraction"), entry.HasKey);
                        return null;
                    }
                case 35: // GetCert
                    reply["fileData"] = Convert.ToBase64String(stores.Find(Str(r, "senderCertId")).Cert.RawData);
                    return null;
                case 39: // ShowCert2
                    CertStores.Print(stores.Find(Str(r, "senderCertId")).Cert);
                    return null;
                case 45: // SetCert2
                case 46: // SetCertWithPrivateKey
                case 65: // ParseCert
                    {
                        var password = mode == 46 && Str(r, "params") != null ? Encoding.UTF8.GetString(Base64(r, "params")) : "";
                        var certs = new X509Certificate2Collection();
                        try
                        {
                            certs.Import(data, password, X509KeyStorageFlags.Exportable);
                        }
                        catch (Exception e)
                        {
                            throw new ServiceError("Не удалось разобрать сертификат: " + e.Message);
                        }
                        if (mode == 46 && !certs.Cast<X509Certificate2>().Any(c => c.HasPrivateKey))
                            throw new ServiceError("В файле нет закрытого ключа");
                        string location, name;
                        FirstStore(r, out location, out name);
                        if (mode != 65)
                            foreach (var c in certs)
                                stores.Add(location, name, c);
                        reply["certInfos"] = certs.Cast<X509Certificate2>().Select(c => stores.CertInfo(c, true, c.HasPrivateKey)).ToArray();
                        return null;
                    }
                case 60: // Import: a zip of certificates; an entry under "<location>/<name>/" goes to that store, others to sscu/My
                    {
                        var infos = new List<object>();
                        using (var zip = new ZipArchive(new MemoryStream(data), ZipArchiveMode.Read))
                            foreach (var item in zip.Entries.Where(e => e.Length > 0))
                            {
                                byte[] bytes;
                                using (var s = item.Open())
                                using (var m = new MemoryStream()) { s.CopyTo(m); bytes = m.ToArray(); }
                                var certs = new X509Certificate2Collection();
                                certs.Import(bytes, "", X509KeyStorageFlags.Exportable);
                                var parts = item.FullName.Split('/');
                                foreach (var c in certs)
                                {
                                    stores.Add(parts.Length >= 3 ? parts[parts.Length - 3] : "sscu", parts.Length >= 3 ? parts[parts.Length - 2] : "My", c);
                                    infos.Add(stores.CertInfo(c, false, c.HasPrivateKey));
                                }
                            }
                        reply["certInfos"] = infos.ToArray();
                        return null;
                    }
                case 41: // GetRecipientsList
                    reply["certificates"] = cms.Recipients(data);
                    return null;
                case 51: // SignRaw
                    return cms.SignRaw(data, Str(r, "senderCertId"), Str(r, "hashAlg"), false);
                case 58: // SignHashRaw
                    return cms.SignRaw(data, Str(r, "senderCertId"), null, true);
                case 52: // VerifyRaw
                    reply["verifyResult"] = cms.VerifyRaw(data, Base64(r, "sendSignData"), Str(r, "senderCertId"), Str(r, "hashAlg"));
                    return null;
                case 56: // SignHash
                    return cms.SignHash(data, Str(r, "senderCertId"), Int(r, "certInclude"), Str(r, "comment"), Str(r, "uri"));
                case 53: case 64: case 55: case 54: case 63: case 31: case 33: case 59:
                    return Streamed(mode, r, data, reply);
                default:
                    throw new ServiceError("Режим не поддерживается: " + mode);
            }
        }

        // Streamed modes: chunks gather under streamId; the final chunk does the work.
        byte[] Streamed(int mode, Dictionary<string, object> r, byte[] chunk, Dictionary<string, object> reply)
        {
            int id = Int(r, "streamId");
            MemoryStream buffer;
            lock (streams)
            {
                if (id == 0)
                    streams[id = ++lastStreamId] = new MemoryStream();
                if (!streams.TryGetValue(id, out buffer))
                    throw new ServiceError("Неизвестный поток: " + id);
                buffer.Write(chunk, 0, chunk.Length);
                if (!Bool(r, "streamFinalChunk"))
                {
                    reply["streamId"] = id;
                    return null;
                }
                streams.Remove(id);
            }
            var data = buffer.ToArray();
            var signature = Base64(r, "sendSignData");
            bool attached = Bool(r, "isAttached");
            switch (mode)
            {
                case 53: // Sign
                    return cms.Sign(data, signature, attached, Str(r, "senderCertId"), Int(r, "certInclude"), Str(r, "comment"), Str(r, "uri"));
                case 64: // CoSign
                    return cms.CoSign(data, Int(r, "signerIndex"), Str(r, "senderCertId"), Int(r, "certInclude"), Str(r, "comment"), Str(r, "uri"));
                case 55: // GetSignInfo
                    reply["signInfo"] = cms.SignInfo(attached ? data : signature, attached ? null : data);
                    return null;
                case 54: // Verify, GetSignedData
                    {
                        byte[] content;
                        reply["verifyResult"] = cms.Verify(attached ? data : signature, attached ? null : data, out content);
                        return Bool(r, "needExtraction") ? content : null;
                    }
                case 63: // Hash
                    return Cms.Hash(data, Str(r, "hashAlg") ?? cms.HashOfCert(Str(r, "senderCertId")));
                case 31: // Encrypt
                    return cms.Encrypt(data, Str(r, "senderCertId"), (Str(r, "recipientCertId") ?? "").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries));
                case 33: // Decrypt
                    return cms.Decrypt(data, Str(r, "recipientCertId"));
                default: // 59 ShowSign
                    cms.PrintSignature(attached ? data : signature, attached ? null : data);
                    return null;
            }
        }
    }
}
