// Tests of PrineVia's client against the stand-in crypto service.
using System;
using System.IO;
using System.Collections.Generic;
using System.IO.Compression;
using System.IO.MemoryMappedFiles;
using System.IO.Pipes;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using PrineVia;
using PrineVia.Client;
using PrineVia.PKI;
using Security.Tests.Support;
using Xunit;

namespace Security.Tests.PrineVia
{
    // Its own service: the import test adds certificates and a store.
    public class ClientTests : IClassFixture<ServiceFixture>
    {
        /// <summary>
        /// The fixture is this class's own, so the import test's new certificates and stores are
        /// seen by no other class.
        /// </summary>
        readonly ServiceFixture fx;
        readonly byte[] data = Encoding.UTF8.GetBytes("Документ для подписи и шифрования");

        public ClientTests(ServiceFixture fx) { this.fx = fx; }

        BellariaClient Http() { return new BellariaHttpClient(fx.HttpUrl); }

        static byte[] Sha256(byte[] d) { using (var h = SHA256.Create()) return h.ComputeHash(d); }

        /// <summary>
        /// Flips the lowest bit of the first byte on a copy, leaving the original intact. For this
        /// document the first UTF-8 byte 0xD0 becomes 0xD1. An empty array would throw.
        /// </summary>
        static byte[] Changed(byte[] d) { var c = (byte[])d.Clone(); c[0] ^= 1; return c; }

        [Fact]
        public void Init_and_ping_over_http_and_pipe()
        {
            // The same init and ping checks run over both transports.
            foreach (var client in new BellariaClient[] { new BellariaHttpClient(fx.HttpUrl), new BellariaPipeClient(fx.PipeAddress) })
            {
                client.Init("CLIENT_ID=tests");
                Assert.Equal("CLIENT_ID=tests", client.InitString);
                string error;
                // The ping's error text becomes the assertion message when the check fails.
                Assert.True(client.PingService(true, out error), error);
            }
        }

        [Fact]
        public void Stores_certificates_info_export_parse_and_import()
        {
            var c = Http();
            Assert.Contains("Root", c.EnumStores("sscu", ""));
            var my = new CarmaStoreNameAddress { location = "sscu", address = "", name = "My" };
            Assert.Contains(fx.Alice.CertId, c.EnumCertificates(my));

            var info = c.GetCertInfo(fx.Alice.CertId);
            Assert.Equal(fx.Alice.CertId, info.CertId);
            Assert.True(info.HasPrivateKey);
            Assert.Contains("CN=Alice", info.Subject);
            // GetCert must return exactly the DER bytes of Alice's certificate file.
            Assert.Equal(File.ReadAllBytes(fx.Alice.CerPath), c.GetCert(fx.Alice.CertId));

            // Parsing leaves the stores as they are; SetCert2, SetCertWithPrivateKey and Import add.
            Assert.Equal(fx.Dave.CertId, c.ParseCert(File.ReadAllBytes(fx.Dave.CerPath)).Single().CertId);
            Assert.DoesNotContain(fx.Dave.CertId, c.EnumCertificates(my));
            // A bare certificate goes into the store without a key, and the PFX with its password
            // brings the private key. Both calls add to sscu:My, as the check that follows shows.
            Assert.False(c.SetCert2(File.ReadAllBytes(fx.Dave.CerPath)).Single().HasPrivateKey);
            Assert.True(c.SetCertWithPrivateKey(File.ReadAllBytes(fx.Dave.PfxPath), ServiceFixture.PfxPassword).Single().HasPrivateKey);
            Assert.Contains(fx.Dave.CertId, c.EnumCertificates(my));

            // CreateDirectory returns the Imported folder, and its grandparent is the bundle root.
            // The zip therefore holds the path sscu/Imported/carol.cer, which becomes the store
            // Carol's certificate is imported into.
            var bundle = Directory.CreateDirectory(Path.Combine(fx.WorkDir, "bundle", "sscu", "Imported")).Parent.Parent.FullName;
            File.Copy(fx.Carol.CerPath, Path.Combine(bundle, "sscu", "Imported", "carol.cer"));
            ZipFile.CreateFromDirectory(bundle, bundle + ".zip");
            c.Import(File.ReadAllBytes(bundle + ".zip"));
            Assert.Contains(fx.Carol.CertId, c.EnumCertificates(new CarmaStoreNameAddress { location = "sscu", address = "", name = "Imported" }));
        }

        [Fact]
        public void Sign_file_detached_and_attached_verify_sign_info_and_signed_data()
        {
            var c = Http();
            var file = Path.Combine(fx.WorkDir, "sign.txt");
            File.WriteAllBytes(file, data);

            // The comment and URI given here are the ones GetSignInfo reads back below from the
            // detached signature.
            var detached = c.Sign2(file, null, fx.Alice.CertId, CertInclude.FullChain, false, comment: "Комментарий", uri: "urn:doc:1");
            var attached = c.Sign2(file, null, fx.Alice.CertId, CertInclude.OnlyEndCert, true);

            Assert.Equal("DONE Valid", c.Verify(data, detached).ToTechnicalResultString());
            Assert.Equal("DONE Valid", c.Verify(attached).ToTechnicalResultString());
            // The detached signature checked against the altered data gives Invalid, not an error.
            Assert.Equal("DONE Invalid", c.Verify(Changed(data), detached).ToTechnicalResultString());

            // GetSignInfo takes file paths, so the detached signature is first written next to the
            // data file.
            var info = c.GetSignInfo(file, WriteTemp("sign.txt.sig", detached)).Single();
            Assert.Equal(fx.Alice.CertId, info.SignCert.CertId);
            Assert.Equal("Комментарий", info.Comment);
            Assert.Equal("urn:doc:1", info.Uri);
            Assert.False(info.IsAttached);
            Assert.True(c.GetSignInfo(attached).Single().IsAttached);
            Assert.Equal(data, c.GetSignedData(attached));
        }

        // A data file another program holds open for reading is read as well, and EncryptStream lets it go again.
        [Fact]
        public void Data_file_held_open_by_a_reader_is_read_and_released()
        {
            var c = Http();
            var file = WriteTemp("held.txt", data);
            var signature = WriteTemp("held.txt.sig", c.Sign2(data, null, fx.Alice.CertId, CertInclude.OnlyEndCert, false));
            // The test holds the data file open for reading while the client works on it. The
            // client must therefore open it without asking for write access or exclusive sharing.
            using (new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                Assert.Equal(fx.Alice.CertId, c.GetSignInfo(file, signature).Single().SignCert.CertId);
                var encrypted = WriteTemp("held.txt.enc", c.Encrypt(file, fx.Alice.CertId, new[] { fx.Bob.CertId }));
                using (new FileStream(encrypted, FileMode.Open, FileAccess.Read, FileShare.Read))
                    Assert.Equal(data, c.Decrypt(encrypted, fx.Bob.CertId));
            }
            using (var encrypted = new MemoryStream())
            {
                using (var result = c.EncryptStream(file, fx.Alice.CertId, new[] { fx.Bob.CertId }))
                    result.CopyTo(encrypted);
                // Opening with FileShare.None fails if any handle to the file is still open.
                // Succeeding here shows that disposing the stream from EncryptStream released the
                // file.
                using (new FileStream(file, FileMode.Open, FileAccess.ReadWrite, FileShare.None)) { }
                Assert.Equal(data, c.Decrypt(encrypted.ToArray(), fx.Bob.CertId));
            }
        }

        string WriteTemp(string name, byte[] content)
        {
            var path = Path.Combine(fx.WorkDir, name);
            File.WriteAllBytes(path, content);
            return path;
        }

        [Fact]
        public void CoSign_and_sign_hash()
        {
            var c = Http();
            var signature = c.Sign2(data, null, fx.Alice.CertId, CertInclude.FullChain, true);
            // Co-signing the attached signature keeps Alice as the main signer and adds Bob as the
            // only co-signer.
            var cosigned = c.CoSign(signature, fx.Bob.CertId, CertInclude.FullChain, 0, true);
            var info = c.GetSignInfo(cosigned).Single();
            Assert.Equal(fx.Alice.CertId, info.SignCert.CertId);
            Assert.Equal(fx.Bob.CertId, info.CoSigners.Single().SignCert.CertId);
            Assert.True(c.Verify(cosigned).IsSignValid);

            // Bob signs only the SHA-256 digest, yet the signature verifies against the full data
            // and fails on the altered data.
            var hashSignature = c.SignHash(Sha256(data), fx.Bob.CertId, CertInclude.OnlyEndCert, false);
            Assert.True(c.Verify(data, hashSignature).IsSignValid);
            Assert.False(c.Verify(Changed(data), hashSignature).IsSignValid);
        }

        [Fact]
        public void Encrypt_to_two_list_recipients_and_decrypt_with_each()
        {
            var c = Http();
            // Alice is both sender and recipient, and the recipient list is compared without
            // regard to order.
            var encrypted = c.Encrypt(data, fx.Alice.CertId, new[] { fx.Alice.CertId, fx.Bob.CertId });
            Assert.Equal(new[] { fx.Alice.CertId, fx.Bob.CertId }.OrderBy(s => s), c.GetRecipientsList(encrypted).OrderBy(s => s));
            Assert.Equal(data, c.Decrypt(encrypted, fx.Alice.CertId));
            Assert.Equal(data, c.Decrypt(encrypted, fx.Bob.CertId));

            // An envelope of the recipient's own CMS tool, its content looking like an OCTET STRING, is read byte for byte.
            var content = new byte[] { 0x04, 0x03, 0x41, 0x42, 0x43, 0x44 };
            // Removing the extension and adding ".pem" gives the PEM file beside Bob's
            // certificate, which openssl cms uses as the recipient.
            string file = Path.Combine(fx.WorkDir, "octets.bin"), bob = Path.ChangeExtension(fx.Bob.CerPath, null);
            File.WriteAllBytes(file, content);
            // The -binary option makes openssl encrypt the file's bytes unchanged, so any
            // difference after decryption comes from the client.
            ServiceFixture.OpenSsl(fx.WorkDir, $"cms -encrypt -binary -outform DER -in \"{file}\" -out \"{file}.enc\" \"{bob}.pem\"");
            Assert.Equal(content, c.Decrypt(File.ReadAllBytes(file + ".enc"), fx.Bob.CertId));
        }

        [Fact]
        public void Hash_sign_raw_verify_raw_and_sign_hash_raw()
        {
            var c = Http();
            // 2.16.840.1.101.3.4.2.1 is the SHA-256 OID, so the result must equal a local SHA-256
            // of the data.
            Assert.Equal(Sha256(data), c.Hash(data, null, "2.16.840.1.101.3.4.2.1"));
            // Without hashAlg the certificate names the algorithm (sha256WithRSA here).
            Assert.Equal(Sha256(data), c.Hash(data, fx.Alice.CertId));

            var signature = c.SignRaw(data, fx.Alice.CertId);
            Assert.True(c.VerifyRaw(data, signature, fx.Alice.CertId).IsSignValid);
            Assert.False(c.VerifyRaw(Changed(data), signature, fx.Alice.CertId).IsSignValid);
            // PKCS#1 v1.5 is deterministic: signing the hash gives the same bytes.
            Assert.Equal(signature, c.SignHashRaw(Sha256(data), fx.Alice.CertId));
        }

        [Fact]
        public void Crypto_service_provider_and_hash_algorithm()
        {
            // The provider uses the default context's client, and this shared static is pointed at
            // the fixture's service.
            BellariaCryptoServiceContext.DefaultInstance.BellariaClient.UrlAddress = fx.HttpUrl;
            var provider = new BellariaCryptoServiceProvider();
            var certBase64 = Convert.ToBase64String(File.ReadAllBytes(fx.Alice.CerPath));

            var signature = provider.SignData(data, fx.Alice.CertId);
            string error;
            Assert.True(provider.VerifyData(data, signature, certBase64, out error), error);
            Assert.False(provider.VerifyData(Changed(data), signature, certBase64, out error));
            // A failed check returns false and fills in the error text.
            Assert.NotEmpty(error);
            // The hash algorithm given to SignData is the one the signature is made with.
            using (var sha512 = new BellariaHashAlgorithm(BellariaHashAlgNameIdentifierType.OID, "2.16.840.1.101.3.4.2.3"))
                Assert.True(provider.VerifyData(data, provider.SignData(data, fx.Alice.CertId, sha512), certBase64, out error, sha512), error);

            // The hash algorithm can also be named by the XML Encryption SHA-256 URI, giving the
            // same digest as the OID.
            var hash = provider.HashData(data, BellariaHashAlgNameIdentifierType.Url, "http://www.w3.org/2001/04/xmlenc#sha256");
            Assert.Equal(Sha256(data), hash);
            // Signing the digest through a certificate object gives the same bytes as SignData on
            // the data. Both use SHA-256 with a deterministic signature.
            Assert.Equal(signature, provider.SignHash(hash, new BellariaX509Certificate(fx.Alice.CertId)));

            // ComputeHash(Stream) feeds 4 KB blocks: the service joins them under one streamId.
            var big = Enumerable.Range(0, 10000).Select(i => (byte)i).ToArray();
            using (var algorithm = new BellariaHashAlgorithm(BellariaHashAlgNameIdentifierType.OID, "2.16.840.1.101.3.4.2.1"))
                Assert.Equal(Sha256(big), algorithm.ComputeHash(new MemoryStream(big)));
        }

        [Fact]
        public void Error_paths_need_cert_service_error_and_non_2xx()
        {
            var c = Http();
            const string missing = "0BADF00DCN=Nobody";
            // An unknown certificate id raises NeedCertException carrying the id that was asked
            // for, whether the call signs or only reads certificate info.
            Assert.Equal(missing, Assert.Throws<NeedCertException>(() => c.Sign(data, missing)).NeedCertId);
            Assert.Equal(missing, Assert.Throws<NeedCertException>(() => c.GetCertInfo(missing)).NeedCertId);
            // Assert.Throws needs this exact type, so bytes that are no envelope must give the
            // service error and not some other exception.
            Assert.Throws<BellariaServiceException>(() => c.Decrypt(new byte[] { 1, 2, 3 }, fx.Alice.CertId));
            // Carol's certificate is in the stores, so the failure to sign raw with it is a
            // service error, not NeedCertException.
            Assert.Throws<BellariaServiceException>(() => c.SignRaw(data, fx.Carol.CertId));

            // Requests under a path the service does not serve get a non-2xx reply, which calls
            // surface as WebException and the ping reports in its error text.
            var notFound = new BellariaHttpClient(fx.HttpUrl + "/missing");
            Assert.Throws<WebException>(() => notFound.EnumStores("sscu", ""));
            Assert.Throws<WebException>(() => notFound.Sign(data, fx.Alice.CertId));
            string error;
            Assert.False(notFound.PingService(false, out error));
            Assert.Contains("404", error);
            // Failed requests release their connections: the service still answers.
            Assert.True(c.PingService(false, out error), error);
        }

        // Init string rules: SERVER= moves the client, an empty CLIENT_ID gets the client's own id,
        // a failed ping throws with its message.
        [Fact]
        public void Init_string_sets_server_and_client_id_and_failed_ping_throws()
        {
            // Port 1 on the loopback address is only the starting URL, and Init must move the
            // client away from it.
            var c = new BellariaHttpClient("http://127.0.0.1:1");
            c.Init("SERVER=\"" + fx.HttpUrl + "\";CLIENT_ID=");
            Assert.Equal(fx.HttpUrl, c.UrlAddress);
            // The empty CLIENT_ID is filled with the client's own id when InitString is built
            // again.
            Assert.Equal("SERVER=\"" + fx.HttpUrl + "\";CLIENT_ID=" + c.ClientId, c.InitString);

            var down = new BellariaHttpClient(fx.HttpUrl + "/missing");
            // Assert.Throws needs the exact Exception type, and its message carries the 404 from
            // the failed ping.
            Assert.Contains("404", Assert.Throws<Exception>(() => down.Init("")).Message);
        }

        // The service's registration (shared memory "carma": JSON, then zero bytes up to 64 KB) moves a client
        // given a bare local address to the registered HTTP point.
        [Fact]
        public void Registration_in_shared_memory_gives_the_local_http_point()
        {
            var json = Encoding.UTF8.GetBytes("{\"version\":1,\"connectionPoints\":[{\"protocol\":\"http\",\"url\":\"" + fx.HttpUrl + "\",\"accessToken\":\"\"}]}");
            // CreateNew fails if a mapping with this name already exists. Its bytes start as zero,
            // so the JSON written below is followed by zeros up to 65536.
            using (var mmf = MemoryMappedFile.CreateNew(@"Global\carma", 65536))
            {
                using (var view = mmf.CreateViewStream())
                    view.Write(json, 0, json.Length);
                var c = new BellariaHttpClient("http://127.0.0.1/");
                c.Init("CLIENT_ID=tests");
                // The bare local address is replaced by the registered URL, with a trailing slash
                // added.
                Assert.Equal(fx.HttpUrl + "/", c.UrlAddress);
            }
        }

        // A pipe service of its own, for replies the stand-in does not give: one request per connection, each
        // answered with the next reply, its header block in two writes. Gives the request lines it got.
        // As the service does, it opens the next pipe instance before closing the current one.
        static Task<List<string>> ServePipe(string name, params string[] replies)
        {
            // Many server instances are allowed, so the next one can be listening while the
            // current connection is still being served.
            Func<NamedPipeServerStream> open = () => new NamedPipeServerStream(name, PipeDirection.InOut,
                NamedPipeServerStream.MaxAllowedServerInstances, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
            return Task.Run(() =>
            {
                var lines = new List<string>();
                var next = open();
                foreach (var reply in replies)
                {
                    next.WaitForConnection();
                    var pipe = next;
                    next = open();
                    using (pipe)
                    {
                        var head = new List<byte>();
                        // The header is read one byte at a time until the blank line that ends it.
                        // Reading stops early if the client disconnects.
                        while (!Encoding.ASCII.GetString(head.ToArray()).EndsWith("\r\n\r\n") && pipe.IsConnected)
                            head.Add((byte)pipe.ReadByte());
                        var request = Encoding.ASCII.GetString(head.ToArray()).Split(new[] { "\r\n" }, StringSplitOptions.None);
                        // The request body is read and discarded by its Content-Length. A request
                        // without that header makes First throw and faults the task.
                        for (int i = int.Parse(request.First(l => l.StartsWith("Content-Length")).Split(':')[1]); i > 0; i--)
                            pipe.ReadByte();
                        lines.Add(request[0]);
                        var body = Encoding.UTF8.GetBytes(reply);
                        // Only the status line and Content-Length go first. The blank line and
                        // body follow after a pause, so the client receives the header block in
                        // two writes.
                        var part = Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\nContent-Length: " + body.Length + "\r\n");
                        pipe.Write(part, 0, part.Length);
                        pipe.Flush();
                        Thread.Sleep(200);
                        var rest = Encoding.ASCII.GetBytes("\r\n").Concat(body).ToArray();
                        pipe.Write(rest, 0, rest.Length);
                        pipe.Flush();
                    }
                }
                // The instance opened for a request that never comes is disposed, so the pipe name
                // is freed.
                next.Dispose();
                return lines;
            });
        }

        // Over the pipe: the pipe name and local path keep their case, a header block in two parts is read,
        // and a service older than the client's minimum version fails the version-checking ping.
        [Fact]
        public async Task Pipe_keeps_url_case_reads_split_headers_and_ping_reports_old_version()
        {
            var name = "SecTest" + Guid.NewGuid().ToString("N").Substring(0, 12);
            // The server listens under the lowercased name while the client is given the
            // mixed-case one. A successful exchange therefore shows the client reaches the
            // lowercased pipe.
            var served = ServePipe(name.ToLowerInvariant(), "{\"errorCode\":0}", "{\"errorCode\":0,\"carmaVersion\":\"56.0.1\"}");
            try
            {
                string error;
                Assert.False(new BellariaPipeClient("pipe://localhost/" + name + "/Api?Doc=A").PingService(true, out error));
                Assert.Contains("(56.0.1)", error);
                // Waiting at most 10 seconds makes a server that never got both requests fail the
                // test instead of hanging it.
                Assert.Same(served, await Task.WhenAny(served, Task.Delay(10000)));
                // The version-checking ping sends a POST and then a GET, both with the path and
                // query in their original case.
                Assert.Equal(new[] { "POST /Api?Doc=A HTTP/1.0", "GET /Api?Doc=A HTTP/1.0" }, await served);
            }
            finally
            {
                // On Unix, .NET backs a named pipe with a socket file of this name in the temp
                // folder, which is removed here.
                File.Delete(Path.Combine(Path.GetTempPath(), "CoreFxPipe_" + name.ToLowerInvariant()));
            }
        }

        // Streamed requests over the pipe: several chunks joined by streamId, replies larger than
        // the pipe client's first 32 KB read.
        [Fact]
        public void Pipe_carries_chunked_requests_and_large_replies()
        {
            var c = new BellariaPipeClient(fx.PipeAddress);
            // With 50000-byte chunks, the 200000-byte document goes as four chunks joined under
            // one streamId. The attached signature that comes back is far larger than 32 KB.
            c.StreamBufferSize = 50000;
            var big = Enumerable.Range(0, 200000).Select(i => (byte)(i * 7)).ToArray();
            var attached = c.Sign2(big, null, fx.Bob.CertId, CertInclude.FullChain, true);
            Assert.True(c.Verify(attached).IsSignValid);
            Assert.Equal(big, c.GetSignedData(attached));
        }
    }
}
