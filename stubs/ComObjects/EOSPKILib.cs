// Stand-in for the crypto service's COM library EOSPKILib (PKI, PKIClass).
// TODO(issue 4): bodies go through PrineVia's BellariaClient against the stand-in service.
using System;

namespace EOSPKILib
{
    public interface PKI
    {
        string Init(string initString);
        string SetCurrentStore(object storeDict);
        string GetCert(string certId, string certFileName);
        string ShowCert2(string certId);
        string CanDo(string funcName);
        string EnumStore(ref object storeDict);
        string EnumCertificates(ref object storeDict);
        string GetCertInfo2(string certId, ref object certInfo);
        string GetCertInfo3(string certId, int checkValidity, ref object certInfo);
    }

    public class PKIClass : PKI
    {
        public string Init(string initString) { throw new NotImplementedException(); }
        public string SetCurrentStore(object storeDict) { throw new NotImplementedException(); }
        public string GetCert(string certId, string certFileName) { throw new NotImplementedException(); }
        public string ShowCert2(string certId) { throw new NotImplementedException(); }
        public string CanDo(string funcName) { throw new NotImplementedException(); }
        public string EnumStore(ref object storeDict) { throw new NotImplementedException(); }
        public string EnumCertificates(ref object storeDict) { throw new NotImplementedException(); }
        public string GetCertInfo2(string certId, ref object certInfo) { throw new NotImplementedException(); }
        public string GetCertInfo3(string certId, int checkValidity, ref object certInfo) { throw new NotImplementedException(); }
    }
}
