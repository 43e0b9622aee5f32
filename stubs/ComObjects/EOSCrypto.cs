// Stand-in for the crypto service's COM library EOSCrypto (Crypto2, Crypto2Class): signing,
// verification, encryption and decryption go through PrineVia's BellariaClient to the running
// crypto service with the stores a PKI object made current (see ServiceLink.cs). Files are
// changed in place as the real library does; signatures are read as DER or Base64.
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using ComObjects;
using PrineVia;
using PrineVia.Client;
using Scripting;

namespace EOSCrypto
{
    public interface Crypto2
    {
        string Init(string initString);
        string Init2(string initString);
        string CanDo(string funcName);
        string GetSignType(string sigFileName);
        string ShowSign(string dataFileName, string sigFileName);
        string Verify(string dataFileName, string sigSpec);
        string Sign2(string dataFileName, string sigFileName, string certId, int attached, uint certInclude, string comment, string uri, int addSigner, int useBase64);
        string CoSign(string dataFileName, string sigFileName, string certId, uint certInclude, string comment, string uri, uint signerIndex, int forceNoVerification);
        string SetCert(string certFileName, string certId);
        string EncryptMulty(string dataFileName, string senderCertId, object recipients, int useBase64);
        string Decrypt2(string dataFileName, string recipientCertId);
        string GetRecepientsList(string dataFileName, ref object list);
        string GetSignInfo(string dataFileName, string sigFileName, ref object info);
        string DetachSignature(string attachedSigFileName, string detachedSigFileName, string dataFileName);
        string AttachSignature(string detachedSigFileName, string dataFileName, string attachedSigFileName);
    }

    public class Crypto2Class : Crypto2
    {
        private BellariaClient client;

        /// <summary>"DONE", or "ERROR …" when the service does not answer.</summary>
        public string Init(string initString)
        {
            try
            {
                client = ServiceLink.Connect(initString);
            }
            catch (Exception e)
            {
                return "ERROR " + e.Message;
            }
            return "DONE";
        }

        /// <summary>As Init, but a service that does not answer throws (E_FAIL).</summary>
        public string Init2(string initString)
        {
            try
            {
                client = ServiceLink.Connect(initString);
            }
            catch (Exception e)
            {
                throw ServiceLink.Fail(e, null, 0);
            }
            return "DONE";
        }

        public string CanDo(string funcName)
        {
            return ServiceLink.WithStores(client).CanDo(funcName) ? "DONE" : "ERROR " + funcName;
        }

        /// <summary>"Attached" or "Detached"; "ERROR …" for a file that is no CMS signature.</summary>
        public string GetSignType(string sigFileName)
        {
            try
            {
                return ServiceLink.IsAttached(ServiceLink.ReadCms(sigFileName)) ? "Attached" : "Detached";
            }
            catch (Exception e)
            {
                return "ERROR " + e.Message;
            }
        }

        /// <summary>sigFileName empty or "attached…": dataFileName is the attached signature.</summary>
        public string ShowSign(string dataFileName, string sigFileName)
        {
            BellariaClient c = ServiceLink.WithStores(client);
            try
            {
                if (IsAttachedSpec(sigFileName))
                    c.ShowSign(ServiceLink.ReadCms(dataFileName), null);
                else
                    c.ShowSign(File.ReadAllBytes(dataFileName), ServiceLink.ReadCms(sigFileName));
            }
            catch (Exception e)
            {
                throw ServiceLink.Fail(e, c, BellariaServiceException.BELLARIA_E_VERIFY);
            }
            return "DONE";
        }

        /// <summary>
        /// sigSpec: a detached signature file, or "attached" (dataFileName is the attached
        /// signature), or attached"&lt;out&gt;" (its content is also written to &lt;out&gt;).
        /// Answers "DONE Valid", "DONE Invalid …", "ERROR …" or "NEED &lt;certId&gt; …".
        /// </summary>
        public string Verify(string dataFileName, string sigSpec)
        {
            BellariaClient c = ServiceLink.WithStores(client);
            try
            {
                VerifyResult result;
                if (IsAttachedSpec(sigSpec))
                {
                    byte[] signature = ServiceLink.ReadCms(dataFileName);
                    result = c.Verify(signature);
                    string outFileName = sigSpec.Substring("attached".Length).Trim('"');
                    if (outFileName != "")
                        File.WriteAllBytes(outFileName, c.GetSignedData(signature));
                }
                else
                    result = c.Verify(File.ReadAllBytes(dataFileName), ServiceLink.ReadCms(sigSpec));
                return result.ToTechnicalResultString();
            }
            catch (NeedCertException e)
            {
                return ServiceLink.Fail(e, c, 0).Message;
            }
            catch (BellariaServiceException e)
            {
                return "ERROR " + e.Message;
            }
            catch (Exception e)
            {
                throw ServiceLink.Fail(e, c, BellariaServiceException.BELLARIA_E_VERIFY);
            }
        }

        /// <summary>
        /// Signs dataFileName into sigFileName (sigFileName "attached": into dataFileName itself).
        /// With addSigner and an existing signature in the target, the signer is added to it,
        /// which keeps its attached or detached form. Base64 output when useBase64.
        /// </summary>
        public string Sign2(string dataFileName, string sigFileName, string certId, int attached, uint certInclude, string comment, string uri, int addSigner, int useBase64)
        {
            BellariaClient c = ServiceLink.WithStores(client);
            string target = IsAttachedSpec(sigFileName) ? dataFileName : sigFileName;
            try
            {
                byte[] signature;
                if (addSigner != 0 && File.Exists(target))
                {
                    byte[] existing = ServiceLink.ReadCms(target);
                    bool wasAttached = ServiceLink.IsAttached(existing);
                    byte[] data = wasAttached ? c.GetSignedData(existing) : File.ReadAllBytes(dataFileName);
                    signature = c.Sign2(data, ServiceLink.WithContent(existing, null), certId, (CertInclude)certInclude, false, true, comment, uri);
                    if (wasAttached)
                        signature = ServiceLink.WithContent(signature, data);
                }
                else
                    signature = c.Sign2(File.ReadAllBytes(dataFileName), null, certId, (CertInclude)certInclude, attached != 0, false, comment, uri);
                ServiceLink.Write(target, signature, useBase64 != 0);
            }
            catch (Exception e)
            {
                throw ServiceLink.Fail(e, c, BellariaServiceException.BELLARIA_E_FILE);
            }
            return "DONE";
        }

        /// <summary>
        /// Countersigns signer signerIndex (0-based) of the signature in sigFileName (sigFileName
        /// "attached": in dataFileName), in place, keeping the file's DER or Base64 form.
        /// </summary>
        public string CoSign(string dataFileName, string sigFileName, string certId, uint certInclude, string comment, string uri, uint signerIndex, int forceNoVerification)
        {
            BellariaClient c = ServiceLink.WithStores(client);
            string target = IsAttachedSpec(sigFileName) ? dataFileName : sigFileName;
            try
            {
                byte[] signature = ServiceLink.ReadCms(target);
                byte[] result = c.CoSign(signature, certId, (CertInclude)certInclude, signerIndex, ServiceLink.IsAttached(signature), comment, uri);
                ServiceLink.Write(target, result, ServiceLink.IsBase64File(target));
            }
            catch (Exception e)
            {
                throw ServiceLink.Fail(e, c, BellariaServiceException.BELLARIA_E_FILE);
            }
            return "DONE";
        }

        /// <summary>Hands the certificate in certFileName to the service for later use (sender of EncryptMulty).</summary>
        public string SetCert(string certFileName, string certId)
        {
            BellariaClient c = ServiceLink.WithStores(client);
            try
            {
                c.SetCert2(File.ReadAllBytes(certFileName));
            }
            catch (Exception e)
            {
                throw ServiceLink.Fail(e, c, BellariaServiceException.BELLARIA_E_BADCERT);
            }
            return "DONE";
        }

        /// <summary>recipients: {recipientsCount, recipientCertId1…N}. Encrypts the file in place.</summary>
        public string EncryptMulty(string dataFileName, string senderCertId, object recipients, int useBase64)
        {
            BellariaClient c = ServiceLink.WithStores(client);
            try
            {
                int count = Convert.ToInt32(((Scripting.IDictionary)recipients)["recipientsCount"]);
                string[] ids = Enumerable.Range(1, count).Select(i => ServiceLink.Get(recipients, "recipientCertId" + i)).ToArray();
                ServiceLink.Write(dataFileName, c.Encrypt(File.ReadAllBytes(dataFileName), senderCertId, ids), useBase64 != 0);
            }
            catch (Exception e)
            {
                throw ServiceLink.Fail(e, c, BellariaServiceException.BELLARIA_E_FILE);
            }
            return "DONE";
        }

        /// <summary>Decrypts the file in place; 0x80C83FB0 when the certificate has no private key here.</summary>
        public string Decrypt2(string dataFileName, string recipientCertId)
        {
            BellariaClient c = ServiceLink.WithStores(client);
            try
            {
                File.WriteAllBytes(dataFileName, c.Decrypt(ServiceLink.ReadCms(dataFileName), recipientCertId));
            }
            catch (Exception e)
            {
                if ((e is BellariaServiceException || e is NeedCertException) && HasNoKey(c, recipientCertId))
                    throw new COMException("Отсутствует закрытый ключ сертификата " + recipientCertId, ServiceLink.FacilityBellaria | ServiceLink.E_NOKEY);
                throw ServiceLink.Fail(e, c, BellariaServiceException.BELLARIA_E_FILE);
            }
            return "DONE";
        }

        /// <summary>list out: {CertCount, CertID1…N} of the encrypted file's recipients.</summary>
        public string GetRecepientsList(string dataFileName, ref object list)
        {
            BellariaClient c = ServiceLink.WithStores(client);
            try
            {
                list = ServiceLink.List("CertCount", "CertID", c.GetRecipientsList(ServiceLink.ReadCms(dataFileName)));
            }
            catch (Exception e)
            {
                throw ServiceLink.Fail(e, c, BellariaServiceException.BELLARIA_E_FILE);
            }
            return "DONE";
        }

        /// <summary>
        /// sigFileName empty or "attached…": dataFileName is the attached signature. info out:
        /// {SignInfoCount, SignInfo1…N}, each with the service's keys (SignId, Uri, Comment,
        /// SignTime/SignTimeUTC as DateTime, SignAlg, HashAlg, IsAttached, VerifyResultEx
        /// {SignatureVerifyResult, SignatureVerifyResultString, CertificateVerifyResult,
        /// CertificateVerifyResultString}, SignCert as GetCertInfo2's certInfo, Extensions {Count,
        /// Extension1…N}), "VerifyResult" ("DONE Valid" …) and, when countersigned, "CoSigners" of
        /// the same shape as info. The index of SignInfoN is N-1 for CoSign.
        /// </summary>
        public string GetSignInfo(string dataFileName, string sigFileName, ref object info)
        {
            BellariaClient c = ServiceLink.WithStores(client);
            try
            {
                SignInfo[] signs = IsAttachedSpec(sigFileName) ? c.GetSignInfo(ServiceLink.ReadCms(dataFileName))
                                                               : c.GetSignInfo(File.ReadAllBytes(dataFileName), ServiceLink.ReadCms(sigFileName));
                info = ServiceLink.List("SignInfoCount", "SignInfo", signs.Select(s => ServiceLink.SignDict(s)));
            }
            catch (Exception e)
            {
                throw ServiceLink.Fail(e, c, BellariaServiceException.BELLARIA_E_VERIFY);
            }
            return "DONE";
        }

        /// <summary>Writes the signature without its content to detachedSigFileName and the content to dataFileName.</summary>
        public string DetachSignature(string attachedSigFileName, string detachedSigFileName, string dataFileName)
        {
            BellariaClient c = ServiceLink.WithStores(client);
            try
            {
                byte[] signature = ServiceLink.ReadCms(attachedSigFileName);
                File.WriteAllBytes(dataFileName, c.GetSignedData(signature));
                ServiceLink.Write(detachedSigFileName, ServiceLink.WithContent(signature, null), ServiceLink.IsBase64File(attachedSigFileName));
            }
            catch (Exception e)
            {
                throw ServiceLink.Fail(e, c, BellariaServiceException.BELLARIA_E_FILE);
            }
            return "DONE";
        }

        /// <summary>Writes the detached signature with dataFileName's content put in to attachedSigFileName.</summary>
        public string AttachSignature(string detachedSigFileName, string dataFileName, string attachedSigFileName)
        {
            try
            {
                byte[] signature = ServiceLink.ReadCms(detachedSigFileName);
                ServiceLink.Write(attachedSigFileName, ServiceLink.WithContent(signature, File.ReadAllBytes(dataFileName)), ServiceLink.IsBase64File(detachedSigFileName));
            }
            catch (Exception e)
            {
                throw ServiceLink.Fail(e, null, BellariaServiceException.BELLARIA_E_FILE);
            }
            return "DONE";
        }

        private static bool IsAttachedSpec(string sigSpec)
        {
            return String.IsNullOrEmpty(sigSpec) || sigSpec.StartsWith("attached", StringComparison.OrdinalIgnoreCase);
        }

        private static bool HasNoKey(BellariaClient c, string certId)
        {
            try
            {
                return !c.GetCertInfo(certId, false).HasPrivateKey;
            }
            catch (NeedCertException)
            {
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
