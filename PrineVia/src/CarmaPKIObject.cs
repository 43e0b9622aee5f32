/*
 * Wraps one PKI COM object, which a field initializer creates from a fixed CLSID, so every
 * instance owns its own COM object regardless of constructor. Each method other than Init and
 * Release first calls CheckCtx, which initializes an attached service context on first use. It
 * then passes the arguments to the COM object and returns its string result. Most methods put both
 * steps inside a try that turns COMException into CarmaServiceException naming the failed action;
 * TranslateCRL2 and CanDo let COM errors through unchanged.
 */
using System;
using System.Runtime.InteropServices;
using EOSPKILib.CCS;


namespace PrineVia
{
    /// <summary>
    /// Обёртка COM-объекта PKI
    /// </summary>
    public class CarmaPKIObject : CarmaCOMObject
    {
        /// <summary>
        /// Конструктор, необходимый для получения универсального интерфейса диспетчеризации
        /// по GUID СОМ-объекта
        /// </summary>
        private PKI pki = (EOSPKILib.CCS.PKI)
        Activator.CreateInstance(
            Type.GetTypeFromCLSID(new Guid("AF180BBD-87EF-4C5C-A842-C1E694B38187")));

        /// <summary>
        /// The context stays null, so CheckCtx is a no-op and the caller must call Init before
        /// other methods.
        /// </summary>
        public CarmaPKIObject()
        {
        }

        /// <summary>
        /// With a context, checked calls run ctx.Init() while the context reports itself
        /// uninitialized.
        /// </summary>
        internal CarmaPKIObject(CarmaCryptoServiceContext ctx)
            : base(ctx)
        {
        }                

        /// <summary>
        /// Инициализация объекта, используя файл PKIconfig
        /// </summary>
        /// <param name="params">Параметры инициализации</param>
        public string Init(System.String @params)
        {
            try
            {
                // No CheckCtx: this call is the initialization itself.
                return pki.Init(@params);
            }
            catch (COMException e)
            {
                throw new CarmaServiceException("инициализировать объект работы с PKI", e.Message, e);
            }
        }

        public string StopCryService()
        {
            try
            {
                // CheckCtx sits inside the try, so a COMException thrown while the context
                // initializes also gets this method's action text.
                CheckCtx();
                return pki.StopCryService();
            }
            catch (COMException e)
            {
                throw new CarmaServiceException("остановить криптосервис", e.Message, e);
            }
        }

        public string GetCertInfo2(System.String certID, ref object certinfo)
        {
            try
            {
                CheckCtx();
                // certinfo is passed by ref so the COM call can hand back a filled result object.
                return pki.GetCertInfo2(certID, ref certinfo);
            }
            catch (COMException e)
            {
                throw new CarmaServiceException("получить параметры сертификата", e.Message, e);
            }
        }
        public string GetCertInfo3(System.String certID, Boolean checkValidity, ref object certinfo)
        {
            try
            {
                CheckCtx();
                // The COM method takes an integer flag, so true becomes 1 and false becomes 0.
                return pki.GetCertInfo3(certID,checkValidity ? 1 : 0, ref certinfo);
            }
            catch (COMException e)
            {
                throw new CarmaServiceException("получить параметры сертификата", e.Message, e);
            }
        }
        public string GetCert(System.String certID, System.String certFilename)
        {
            try
            {
                CheckCtx();
                return pki.GetCert(certID, certFilename);
            }
            catch (COMException e)
            {
                // Uses the two-argument CarmaServiceException constructor with a generic phrase.
                // The COM message stays reachable only through the inner exception.
                throw new CarmaServiceException("Ошибка при работе с сертификатом", e);              
            }
        }

        public string SetCurrentStore(object @params)
        {
            try
            {
                CheckCtx();
                // params goes in by value here. EnumStore, EnumCertificates and GetCurrentStore
                // take it by ref so the COM object can return a list in it.
                return pki.SetCurrentStore(@params);
            }
            catch (COMException e)
            {
                throw new CarmaServiceException("установить выбранные хранилища в качестве рабочего", e.Message, e);
            }
        }
        public string EnumStore(ref object @params)
        {
            try
            {
                CheckCtx();
                return pki.EnumStore(ref @params);
            }
            catch (COMException e)
            {
                throw new CarmaServiceException("получить список доступных хранилищ", e.Message, e);
            }
        }
        public string EnumCertificates(ref object @params)
        {
            try
            {
                CheckCtx();
                return pki.EnumCertificates(ref @params);
            }
            catch (COMException e)
            {
                throw new CarmaServiceException("получить список сертификатов в данном хранилище", e.Message, e);
            }
        }
        public string ShowCert2(System.String certID)
        {
            try
            {
                CheckCtx();
                return pki.ShowCert2(certID);
            }
            catch (COMException e)
            {
                throw new CarmaServiceException("показать информацию о сертификате", e.Message, e);
            }
        }
        public string TranslateCRL2(System.String CRLID, ref object revokeCertIdList)
        {
            // No try here or in CanDo, so callers of these two see the raw COMException.
            CheckCtx();
            return pki.TranslateCRL2(CRLID, ref revokeCertIdList);
        }
        public string CanDo(System.String funcName)
        {
            CheckCtx();
            return pki.CanDo(funcName);
        }
        public string SetCert2(System.String certFilename, ref object certinfo)
        {
            try
            {
                CheckCtx();
                return pki.SetCert2(certFilename, ref certinfo);
            }
            catch (COMException e)
            {
                throw new CarmaServiceException("загрузить сертификат", e.Message, e);
            }
        }
        public string SetCertWithPrivateKey(System.String certFilename,  System.String CertPassword, ref object certinfo)
        {
            try
            {
                CheckCtx();
                // The password goes straight to the COM call; this wrapper keeps no copy of it.
                return pki.SetCertWithPrivateKey(certFilename, CertPassword, ref certinfo);
            }
            catch (COMException e)
            {
                throw new CarmaServiceException("загрузить сертификат", e.Message, e);
            }
        }
        public string GetCurrentStore(ref object @params)
        {
            try
            {
                CheckCtx();
                return pki.GetCurrentStore(ref @params);
            }
            catch (COMException e)
            {
                throw new CarmaServiceException("получить список подключенных в данный момент хранилищ", e.Message, e);
            }
        }

        public void Release()
        {
            // After this call any use of pki throws InvalidComObjectException, so Release must be
            // the last call on the wrapper.
            Marshal.FinalReleaseComObject(pki);
        }
    }
}
