// Stand-in for the crypto service's COM library EOSCrypto (Crypto2, Crypto2Class).
// TODO(issue 4): bodies go through PrineVia's BellariaClient against the stand-in service.
using System;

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
        public string Init(string initString) { throw new NotImplementedException(); }
        public string Init2(string initString) { throw new NotImplementedException(); }
        public string CanDo(string funcName) { throw new NotImplementedException(); }
        public string GetSignType(string sigFileName) { throw new NotImplementedException(); }
        public string ShowSign(string dataFileName, string sigFileName) { throw new NotImplementedException(); }
        public string Verify(string dataFileName, string sigSpec) { throw new NotImplementedException(); }
        public string Sign2(string dataFileName, string sigFileName, string certId, int attached, uint certInclude, string comment, string uri, int addSigner, int useBase64) { throw new NotImplementedException(); }
        public string CoSign(string dataFileName, string sigFileName, string certId, uint certInclude, string comment, string uri, uint signerIndex, int forceNoVerification) { throw new NotImplementedException(); }
        public string SetCert(string certFileName, string certId) { throw new NotImplementedException(); }
        public string EncryptMulty(string dataFileName, string senderCertId, object recipients, int useBase64) { throw new NotImplementedException(); }
        public string Decrypt2(string dataFileName, string recipientCertId) { throw new NotImplementedException(); }
        public string GetRecepientsList(string dataFileName, ref object list) { throw new NotImplementedException(); }
        public string GetSignInfo(string dataFileName, string sigFileName, ref object info) { throw new NotImplementedException(); }
        public string DetachSignature(string attachedSigFileName, string detachedSigFileName, string dataFileName) { throw new NotImplementedException(); }
        public string AttachSignature(string detachedSigFileName, string dataFileName, string attachedSigFileName) { throw new NotImplementedException(); }
    }
}
