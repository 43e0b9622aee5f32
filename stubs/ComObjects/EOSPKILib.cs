// Stand-in for the crypto service's COM library EOSPKILib (PKI, PKIClass): each call goes through
// PrineVia's BellariaClient to the running crypto service (see ServiceLink.cs).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ComObjects;
using PrineVia;
using PrineVia.Client;
using Scripting;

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
        private BellariaClient client;

        /// <summary>Connects to the service (SERVER of the init string or the client's default); E_FAIL when it does not answer.</summary>
        public string Init(string initString)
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

        /// <summary>
        /// storeDict: {StoreLocation, StoreAddress, StoreName[, AdditionalStores: {Count,
        /// AdditionalStore1…N: {StoreLocation, StoreAddress, StoreName}}]}. Every store is opened
        /// once (E_FAIL when one cannot be), then they become the current stores of the process.
        /// </summary>
        public string SetCurrentStore(object storeDict)
        {
            List<object> dicts = new List<object> { storeDict };
            object more = ((Scripting.IDictionary)storeDict)["AdditionalStores"];
            int count = more == null ? 0 : Convert.ToInt32(((Scripting.IDictionary)more)["Count"]);
            for (int i = 1; i <= count; i++)
                dicts.Add(((Scripting.IDictionary)more)["AdditionalStore" + i]);
            CarmaStoreNameAddress[] stores = dicts.Select(d => Store(d)).ToArray();
            BellariaClient c = ServiceLink.WithStores(client);
            try
            {
                foreach (CarmaStoreNameAddress store in stores)
                    c.EnumCertificates(store);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message, ServiceLink.E_FAIL);
            }
            ServiceLink.CurrentStores = stores;
            return "DONE";
        }

        /// <summary>Writes the certificate (DER) to certFileName.</summary>
        public string GetCert(string certId, string certFileName)
        {
            BellariaClient c = ServiceLink.WithStores(client);
            try
            {
                File.WriteAllBytes(certFileName, c.GetCert(certId));
            }
            catch (Exception e)
            {
                throw ServiceLink.Fail(e, c, BellariaServiceException.BELLARIA_E_BADCERT);
            }
            return "DONE";
        }

        /// <summary>A certificate the current stores lack fails with a message starting "NEED".</summary>
        public string ShowCert2(string certId)
        {
            BellariaClient c = ServiceLink.WithStores(client);
            try
            {
                c.ShowCert2(certId);
            }
            catch (Exception e)
            {
                throw ServiceLink.Fail(e, c, BellariaServiceException.BELLARIA_E_BADCERT);
            }
            return "DONE";
        }

        public string CanDo(string funcName)
        {
            return ServiceLink.WithStores(client).CanDo(funcName) ? "DONE" : "ERROR " + funcName;
        }

        /// <summary>storeDict in: {StoreLocation, StoreAddress}; out: {StoreCount, Store1…N} (store names).</summary>
        public string EnumStore(ref object storeDict)
        {
            BellariaClient c = ServiceLink.WithStores(client);
            try
            {
                string[] names = c.EnumStores(ServiceLink.Get(storeDict, "StoreLocation"), ServiceLink.Get(storeDict, "StoreAddress"));
                storeDict = ServiceLink.List("StoreCount", "Store", names);
            }
            catch (Exception e)
            {
                throw ServiceLink.Fail(e, c, BellariaServiceException.BELLARIA_E_STORE);
            }
            return "DONE";
        }

        /// <summary>storeDict in: {StoreLocation, StoreAddress, StoreName}; out: {CertCount, CertID1…N}.</summary>
        public string EnumCertificates(ref object storeDict)
        {
            BellariaClient c = ServiceLink.WithStores(client);
            try
            {
                string[] ids = c.EnumCertificates(Store(storeDict));
                storeDict = ServiceLink.List("CertCount", "CertID", ids);
            }
            catch (Exception e)
            {
                throw ServiceLink.Fail(e, c, BellariaServiceException.BELLARIA_E_STORE);
            }
            return "DONE";
        }

        public string GetCertInfo2(string certId, ref object certInfo)
        {
            return GetCertInfo3(certId, 1, ref certInfo);
        }

        /// <summary>
        /// certInfo out: the service's certificate keys (Serial, Issuer, Description = subject,
        /// X500NameIssuer, ValidFrom/ValidTo[UTC] as DateTime, HasPrivateKey, Validity,
        /// ValidityNumber, Version, SignatureAlg, PublicKeyAlg, SubjectTags/IssuerTags as
        /// dictionaries, RawData, IssuerCert as a nested certInfo …) plus CertID.
        /// </summary>
        public string GetCertInfo3(string certId, int checkValidity, ref object certInfo)
        {
            BellariaClient c = ServiceLink.WithStores(client);
            try
            {
                certInfo = ServiceLink.CertDict(c.GetCertInfo(certId, checkValidity != 0));
            }
            catch (Exception e)
            {
                throw ServiceLink.Fail(e, c, BellariaServiceException.BELLARIA_E_BADCERT);
            }
            return "DONE";
        }

        private static CarmaStoreNameAddress Store(object dict)
        {
            return new CarmaStoreNameAddress
            {
                location = ServiceLink.Get(dict, "StoreLocation"),
                address = ServiceLink.Get(dict, "StoreAddress"),
                name = ServiceLink.Get(dict, "StoreName")
            };
        }
    }
}
