/*
 * Wraps one Crypto2 COM object, which a field initializer creates from a fixed CLSID, so each
 * wrapper owns its own COM instance whichever constructor runs. Almost every method first calls
 * CheckCtx, then passes its arguments unchanged to the COM object and returns the COM object's
 * string result. CheckCtx initializes an attached service context the first time it is needed.
 * Init and Init2 skip that check because they set the object up. Init, Hash, SignHashRaw and
 * SignRaw turn COMException into CarmaServiceException; the other methods let COM errors reach the
 * caller as they are.
 */
using System;
using System.Runtime.InteropServices;

using Scripting.CCS;

namespace PrineVia
{
    /// <summary>
    /// Обёртка СОМ-объекта Crypto2
    /// </summary>
    public class CarmaCryptoObject : CarmaCOMObject
    {
        /// <summary>
        /// Конструктор, необходимый для получения универсального интерфейса диспетчеризации
        /// по GUID СОМ-объекта
        /// </summary>
        EOSCrypto.CCS.Crypto2 crypto = (EOSCrypto.CCS.Crypto2)
            Activator.CreateInstance(Type.GetTypeFromCLSID(
            new Guid("17DBC324-B1CB-441D-8F1F-8766A83A484A")));
        /// <summary>
        /// The base context stays null here, so CheckCtx does nothing and nothing initializes the
        /// COM object for the caller; the caller has to call Init or Init2 itself.
        /// </summary>
        public CarmaCryptoObject()
        {
        }

        /// <summary>
        /// With a context, the first checked call runs ctx.Init() while ctx.initialized is false,
        /// so callers that get the wrapper through the context need not initialize it themselves.
        /// </summary>
        internal CarmaCryptoObject(CarmaCryptoServiceContext ctx)
            : base(ctx)
        {
        }

        /// <summary>
        /// Инициализация объекта, используя файл PKIconfig
        /// </summary>
        /// <param name="params">Параметры инициализации</param>
        public string Init(string @params)
        {
            // CheckCtx is absent because this call does the initialization rather than depending
            // on it.
            try
            {
                return crypto.Init(@params);
            }
            catch (COMException e)
            {
                // Callers catch one exception type: it carries a description of the failed action,
                // the COM message and the original COMException as inner exception, which still
                // holds the HRESULT.
                throw new CarmaServiceException("инициализировать объект работы с криптографией", e.Message, e);
            }
        }

        public string CanDo(System.String funcName)
        {
            CheckCtx();
            // No try here. A COMException from this method, and from the similar forwarding
            // methods below without a try, reaches the caller unwrapped.
            return crypto.CanDo(funcName);
        }
        public string SetCert(System.String certFilename, System.String certId)
        {
            CheckCtx();
            return crypto.SetCert(certFilename, certId);
        }
        public string PreloadKey(System.String userCertId)
        {
            CheckCtx();
            return crypto.PreloadKey(userCertId);
        }
        public string Encrypt(System.String dataFilename, System.String senderCertId, System.String recipientCertId)
        {
            CheckCtx();
            return crypto.Encrypt(dataFilename, senderCertId, recipientCertId);
        }
        public string Decrypt(System.String dataFilename, System.String recipientCertId)
        {
            CheckCtx();
            return crypto.Decrypt(dataFilename, recipientCertId);
        }
        public string Sign(System.String dataFilename, System.String signFilename, System.String signerCertId)
        {
            CheckCtx();
            return crypto.Sign(dataFilename, signFilename, signerCertId);
        }
        public string Verify(System.String dataFilename, System.String signFilename)
        {
            CheckCtx();
            return crypto.Verify(dataFilename, signFilename);
        }
        public string ShowCert(System.String certFilename)
        {
            CheckCtx();
            return crypto.ShowCert(certFilename);
        }
        public string TranslateCRL(System.String CRLFilename, System.String revokeCertIdFilename)
        {
            CheckCtx();
            return crypto.TranslateCRL(CRLFilename, revokeCertIdFilename);
        }
        public string GetCertInfo(System.String certFilename, object info)
        {
            CheckCtx();
            return crypto.GetCertInfo(certFilename, info);
        }
        public string IsKeyValid(string certFilename)
        {
            CheckCtx();
            return crypto.IsKeyValid(certFilename);
        }
        public ICryptoEventHandler EventHandler
        {
            // The getter casts whatever the COM object holds. An object that does not implement
            // ICryptoEventHandler throws InvalidCastException, while the setter stores any value
            // without a check.
            get { return (ICryptoEventHandler)crypto.eventHandler; }
            set { crypto.eventHandler = value; }
        }

        /// <summary>
        /// Flags such as useBase64 pass through as int without conversion. The PKI wrapper's
        /// GetCertInfo3 differs: it maps a bool to 1 or 0.
        /// </summary>
        public string EncryptMulty(System.String dataFilename, System.String senderCertId, System.Object @params, int useBase64)
        {
            CheckCtx();
            return crypto.EncryptMulty(dataFilename, senderCertId, @params, useBase64);
        }
        public string Sign2(System.String dataFilename, System.String signFilename,
            System.String signerCertId, int Attached, uint CertInclude,
            System.String Comment, System.String uri, int AddSigner, int useBase64)
        {
            CheckCtx();
            return crypto.Sign2(dataFilename, signFilename, signerCertId,
                Attached, CertInclude, Comment, uri, AddSigner, useBase64);
        }
        public string SignHash(System.String dataFilename, System.String signFilename,
            System.String signerCertId, int Attached, uint CertInclude,
            System.String Comment, System.String uri, int AddSigner, int useBase64)
        {
            CheckCtx();
            return crypto.SignHash(dataFilename, signFilename, signerCertId,
                Attached, CertInclude, Comment, uri, AddSigner, useBase64);
        }
        public string CoSign(System.String dataFilename, System.String signFilename,
            System.String signerCertId, uint CertInclude, System.String Comment,
            System.String uri, uint SignerIndex, int ForceNoVerification)
        {
            CheckCtx();
            return crypto.CoSign(dataFilename, signFilename, signerCertId,
                CertInclude, Comment, uri, SignerIndex, ForceNoVerification);
        }
        /// <summary>
        /// params is passed by ref so the COM call can replace it with a result object, which the
        /// caller reads after the call returns.
        /// </summary>
        public string GetSignInfo(System.String dataFilename, System.String signFilename,
            ref object @params)
        {
            CheckCtx();
            return crypto.GetSignInfo(dataFilename, signFilename, ref @params);
        }
        public string ShowSign(System.String dataFilename, System.String signFilename)
        {
            CheckCtx();
            return crypto.ShowSign(dataFilename, signFilename);
        }
        public string StopCryService()
        {
            CheckCtx();
            return crypto.StopCryService();
        }
        /// <summary>
        /// Besides skipping CheckCtx, this method does not convert COM errors to
        /// CarmaServiceException, unlike Init.
        /// </summary>
        public string Init2(System.String @params)
        {
            // на вызываемые до Init функции проверку CheckCtx() не делаем !
            return crypto.Init2(@params);
        }
        public string Decrypt2(System.String dataFilename, System.String recipientCertId)
        {
            CheckCtx();
            return crypto.Decrypt2(dataFilename, recipientCertId);
        }

        /// <summary>
        /// Получить список RecepientInfo
        /// </summary>
        public string GetRecepientsList(System.String dataFilename, ref object list)
        {
            CheckCtx();
            return crypto.GetRecepientsList(dataFilename, ref list);
        }

        public string Hash(string FileName, string certId, object @params)
        {
            try
            {
                // CheckCtx is inside the try, so a COMException raised while the context
                // initializes is also wrapped and reported with this method's action text.
                CheckCtx();
                return crypto.Hash(FileName, certId, @params);
            }
            catch (COMException e)
            {
                throw new CarmaServiceException("хэшировать данные", e.Message, e);
            }
        }

        public string SignHashRaw(string FileName, string certId, object @params)
        {
            try
            {
                CheckCtx();
                return crypto.SignHashRaw(FileName, certId, @params);
            }
            catch (COMException e)
            {
                // SignHashRaw and SignRaw use the same action text, so the message alone does not
                // show which of the two failed.
                throw new CarmaServiceException("подписать данные", e.Message, e);
            }
        }

        public string SignRaw(string FileName, string certId, object @params)
        {
            try
            {
                CheckCtx();
                return crypto.SignRaw(FileName, certId, @params);
            }
            catch (COMException e)
            {
                throw new CarmaServiceException("подписать данные", e.Message, e);
            }
        }

        public void VerifyRaw(string FileName, string certId, string Signature, object @params)
        {
            // The COM result is not returned. Exceptions from the check or the call are not
            // wrapped.
            CheckCtx();
            crypto.VerifyRaw(FileName, certId, Signature, @params);
        }

        public void Release()
        {
            // FinalReleaseComObject drops the runtime wrapper's reference count to zero, so any
            // later call through crypto on this instance throws InvalidComObjectException. Release
            // has no CheckCtx and works even if Init never ran.
            Marshal.FinalReleaseComObject(crypto);
        }
    }
}
