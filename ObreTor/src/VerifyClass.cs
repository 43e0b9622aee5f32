/*
 * Verifies a signature file through COM crypto and PKI objects and shows the outcome in a modal
 * result form. Verify stores the init strings and file names in fields and initializes both COM
 * objects. It optionally selects certificate stores, decides whether the signature is attached or
 * detached, and resolves which data file to check. It then runs the check, collects signature
 * info, and wires private handlers to the form's events before showing it. The handlers run only
 * while the form is open and reuse the file names and attached flag that Verify left in the
 * fields. SetResultDialogTitleAndBehavior affects the form only if it is called before Verify, and
 * GetSelectedSignatureIndex returns -1 until a form has been closed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using EOSCrypto;
using EOSPKILib;
using Scripting;

namespace ObreTor
{
    internal class VerifyClass
    {
        /// <summary>
        /// Passed with the title to the form's SetWindowTitle when Verify builds the form.
        /// </summary>
        private bool bResultDialogNeedsSignSelection;
        /// <summary>
        /// Recreated on every Verify call around EosPKI; it is used to make the caller's store list
        /// current.
        /// </summary>
        private PKITreeHandler SignatureVerificationMasterTreeHandler;
        /// <summary>
        /// Set by Verify, either from an "attached" pseudo-name or by signature type detection. It
        /// is passed to the form constructor and gates extraction of the signed file.
        /// </summary>
        private bool bIsAttachedSignature;
        private SignatureVerificationResultForm signatureVerificationResultForm;

        /// <summary>
        /// Initializes both COM objects with the application configuration's strings, not the ones
        /// given to Verify, then asks the crypto object for the signature type. Only the exact
        /// strings "Attached" and "Detached" are accepted. Any other value shows an error, leaves
        /// bIsAttached unchanged and returns Cancel.
        /// </summary>
        private DialogResult IsSignatureAttached(string strFileName, ref bool bIsAttached, bool bIsRecursiveCall)
        {
            ApplicationConfiguration appConfig = new ApplicationConfiguration();
            EosCrypto.Init2(appConfig.CryptoInitString);   // для проверки типа подписи
            EosPKI.Init(appConfig.PKIInitString);
            string strSignType = EosCrypto.GetSignType(strFileName);
            if ((strSignType == "Attached") || (strSignType == "Detached"))
                bIsAttached = (strSignType == "Attached");
            else
            {
                MessageBoxEx.Show(@"Невозможно определить тип подписи!", @"Ошибка обработки файла подписи");
                return DialogResult.Cancel;
            }

            return DialogResult.OK;
        }

        /// <summary>
        /// Verify reads both fields only when it creates the form, so calls made after Verify have
        /// no effect on a form already shown.
        /// </summary>
        public void SetResultDialogTitleAndBehavior(string strNewResultDialogTitle, bool bResultDialogNeedsSignSelection)
        {
            this.strResultDialogTitle = strNewResultDialogTitle;
            this.bResultDialogNeedsSignSelection = bResultDialogNeedsSignSelection;
        }
        /// <summary>
        /// Both COM objects live as long as this instance and are shared by Verify and every form
        /// handler.
        /// </summary>
        private EOSPKILib.PKIClass EosPKI = new PKIClass();
        private EOSCrypto.Crypto2Class EosCrypto = new Crypto2Class();
        private string strSigFileName = String.Empty;
        private string strFileName = String.Empty;
        private string strResultDialogTitle = @"Результат проверки подписи";
        /// <summary>
        /// Stays -1 until Verify copies the form's selection after the dialog closes.
        /// </summary>
        private int iSelectedSignatureIndex = -1;
        public int GetSelectedSignatureIndex()
        {
            return this.iSelectedSignatureIndex;
        }

        /// <summary>
        /// Recorded by Verify from its arguments.
        /// </summary>
        private string strCryptoAxInitString = String.Empty;
        private string strPKIInitString = String.Empty;

        /// <summary>
        /// Calls CanDo first, then ShowCert2, and a COMException from either call lands in the
        /// catch. A message containing "NEED" is reported as the certificate missing from the
        /// chosen recipient store. Any other message is shown as it is.
        /// </summary>
        private void signatureVerificationResultForm_ShowCert2(string strCertId)
        {
            try
            {
                this.EosPKI.CanDo("ShowCert2");
                this.EosPKI.ShowCert2(strCertId);
            }
            catch (System.Runtime.InteropServices.COMException ex)
            {
                if (ex.Message.IndexOf("NEED") != -1)
                {
                    MessageBoxEx.Show(@"Не удалось показать полную информацию о сертификате, так как он отсутствует в выбранном хранилище сертификатов получателей!");
                }
                else
                {
                    MessageBoxEx.Show("Не удалось показать информацию о сертификате.\r\nСообщение об ошибке: " + ex.Message + @".", @"Ошибка показа информации о сертификате");
                }
            }
        }


        // Return true if it is possible to call PKI control's ShowCert2 method.
        //
        private bool signatureVerificationResultForm_CanDoShowCert2()
        {
            // Any exception from CanDo, not only a COMException, counts as ShowCert2 being
            // unavailable.
            try
            {
                this.EosPKI.CanDo("ShowCert2");
            }
            catch
            {
                return false;
            }

            // If no exception, return true to indicate that ShowCert2 method is available.
            return true;
        }


        /// <summary>
        /// Re-initializes the crypto object from configuration, then shows the signature only if
        /// CanDo's answer has no "ERROR". Otherwise nothing is shown and no message appears. For an
        /// attached signature the stored names are the signature file and "attached".
        /// </summary>
        private void signatureVerificationResultForm_ShowSign()
        {
            ApplicationConfiguration appConfig = new ApplicationConfiguration();
            try
            {
                EosCrypto.Init2(appConfig.CryptoInitString);
                if (EosCrypto.CanDo("ShowSign").IndexOf("ERROR") == -1)
                {
                    EosCrypto.ShowSign(this.strFileName, this.strSigFileName);
                }
            }
            catch (System.Runtime.InteropServices.COMException ex)
            {
                MessageBoxEx.Show("Не удалось показать подпись.\r\nСообщение об ошибке: " + ex.Message + @".", @"Ошибка показа подписи");
            }
        }


        // Return true if it is possible (according to the file type) to call PKI ShowSign method on the signature file
        //           of the file being verified.
        //
        private bool signatureVerificationResultForm_CanDoShowSign()
        {
            ApplicationConfiguration appConfig = new ApplicationConfiguration();
            // Availability uses Init, not Init2 as ShowSign does, and both checks only test for
            // the substring "ERROR".
            if (EosCrypto.Init(appConfig.CryptoInitString).IndexOf("ERROR") != -1 )
            {
                return false;
            }

            if (EosCrypto.CanDo("ShowSign").IndexOf("ERROR") != -1)
            {
                return false;
            }

            // If no error, return true to indicate that ShowSign method is available.
            return true;
        }


        /// <summary>
        /// Does nothing for a detached signature. Here strFileName is the field, which for an
        /// attached signature holds the signature file itself.
        /// </summary>
        private void signatureVerificationResultForm_ExtractFileFromSignature(string strUri)
        {
            if (this.bIsAttachedSignature)
            {
                string strExtractedFilePathAndName = String.Empty;
                SaveFileDialog dlgSaveFileDialog = new SaveFileDialog();
                //   baseDirectory and fileName (dlgSaveFileDialog.InitialDirectory and dlgSaveFileDialog.FileName) are entered, so that the dialog shows the file name in
                // details view
                if (this.strFileName.IndexOf("\\") != -1)
                {
                    // The directory is the text before the last backslash, e.g. "C:\d\a.txt.sig"
                    // gives "C:\d".
                    dlgSaveFileDialog.InitialDirectory = this.strFileName.Substring(0, this.strFileName.LastIndexOf("\\"));
                    // An empty name from the form is replaced with the file name minus its last
                    // extension, e.g. "a.txt.sig" becomes "a.txt". This happens only when the path
                    // contains a backslash, so otherwise the name stays as passed.
                    if (String.IsNullOrEmpty(strUri))
                        strUri = Path.GetFileNameWithoutExtension(this.strFileName);
                }
                dlgSaveFileDialog.Filter = @"Все файлы (*.*)|*.*";
                dlgSaveFileDialog.Title = @"Введите имя, под которым следует сохранить извлеченный файл:";
                dlgSaveFileDialog.FileName = strUri;
                dlgSaveFileDialog.OverwritePrompt = true;
                DialogResult result = dlgSaveFileDialog.ShowDialog();

                if (result != DialogResult.OK)
                {
                    return;
                }

                strExtractedFilePathAndName = dlgSaveFileDialog.FileName;
                ApplicationConfiguration appConfig = new ApplicationConfiguration();
                // Init's result string is checked for "ERROR" before extraction is attempted.
                string strMsg = EosCrypto.Init(appConfig.CryptoInitString);

                if (strMsg.IndexOf("ERROR") != -1)
                {
                    MessageBoxEx.Show("Не удалось инициализировать объект криптографии!\r\nСообщение об ошибке: " + strMsg + @".", @"Ошибка извлечения файла из присоединенной подписи");
                    return;
                }

                // Extraction reuses Verify with "attached" directly followed by the quoted output
                // path, e.g. attached"C:\out\a.txt".
                strMsg = EosCrypto.Verify(strFileName, @"attached""" + strExtractedFilePathAndName + @"""");
                // Success needs "DONE" in the answer and no "NEED".
                if ((strMsg.IndexOf("DONE") == -1) || (strMsg.IndexOf("NEED") != -1))
                {
                    MessageBoxEx.Show("Не удалось извлечь файл из присоединенной подписи.\r\nСообщение об ошибке: " + strMsg + @".", @"Ошибка извлечения файла из присоединенной подписи");
                    return;
                }

                MessageBoxEx.Show(@"Файл успешно извлечен из присоединенной подписи", @"Сохранение файла");
            }
        }

        /// <summary>
        /// Verifies strSigFileName (a detached signature, an attached one, or "attached": then
        /// strFileName is the attached signature) against the given stores and shows the results
        /// window. An empty strFileName with a detached signature means the data file beside it,
        /// named without the signature's extension. Returns true when the verification was done
        /// ("DONE" and no "NEED"), whatever its result; COM errors are passed on to the caller.
        /// </summary>
        public bool Verify(string strCryptoInitString, string strPKIInitString, string strFileName, string strSigFileName, ref List<string> storeAddressList, bool bCalledFromOtherMaster, bool bIgnoreExtension)
        {
            // Kept in fields because the form handlers run later and read strFileName,
            // strSigFileName and the attached flag from there.
            this.strCryptoAxInitString = strCryptoInitString;
            this.strPKIInitString = strPKIInitString;
            this.strFileName = strFileName;
            this.strSigFileName = strSigFileName;
            EosCrypto.Init2(strCryptoInitString);
            EosPKI.Init(strPKIInitString);
            this.SignatureVerificationMasterTreeHandler = new PKITreeHandler(EosPKI);
            // An empty list skips store selection. A failed SetCurrentStore returns false with no
            // message from this method.
            if ((storeAddressList.Count > 0) && !this.SignatureVerificationMasterTreeHandler.SetCurrentStore(ref storeAddressList))
                return false;

            // An "attached" prefix means strFileName already names the attached signature, so type
            // detection and the extension check are skipped.
            if (strSigFileName.StartsWith("attached"))
                this.bIsAttachedSignature = true;
            else
            {
                // The prompt appears only when neither flag is set and the lower-cased extension
                // differs from ".sig", so ".SIG" passes without asking. Because of
                // short-circuiting, the message box is shown only when all earlier conditions
                // hold.
                if (!bIgnoreExtension && !bCalledFromOtherMaster && (Path.GetExtension(strSigFileName).ToLower() != ".sig") &&
                    MessageBoxEx.Show("Расширение данного файла \"" + Path.GetExtension(strSigFileName) + "\" не соответствует расширению файлов подписи \".sig\"\r\nВы уверены, что хотите продолжить?", "Несоответствие маски файла", MessageBoxButtons.YesNo) == DialogResult.No)
                    return false;
                // On failure IsSignatureAttached has already shown its own message.
                if (IsSignatureAttached(strSigFileName, ref this.bIsAttachedSignature, false) != DialogResult.OK)
                    return false;
                if (this.bIsAttachedSignature)
                {
                    // The attached signature is itself the file verified.
                    this.strFileName = strSigFileName;
                    // The pseudo-name "attached" tells the crypto calls that the first argument
                    // carries both data and signature.
                    this.strSigFileName = "attached";
                }
                else if (String.IsNullOrEmpty(this.strFileName))
                {
                    // Strips the last extension, e.g. "C:\d\a.txt.sig" becomes "C:\d\a.txt". A
                    // signature without an extension yields its own name.
                    this.strFileName = strSigFileName.Substring(0, strSigFileName.Length - Path.GetExtension(strSigFileName).Length);
                    // If the derived data file is not on disk, the user picks one, and cancelling
                    // returns false.
                    if (!File.Exists(this.strFileName))
                    {
                        OpenFileDialog dlgOpenFileDialog = new OpenFileDialog();
                        dlgOpenFileDialog.Filter = @"Все файлы (*.*)|*.*";
                        dlgOpenFileDialog.Title = @"Выберите файл, подпись которого следует проверить:";
                        if (dlgOpenFileDialog.ShowDialog() != DialogResult.OK)
                            return false;
                        this.strFileName = dlgOpenFileDialog.FileName;
                    }
                }
            }

            // The answer is kept for the return value, which is computed only after the form
            // closes.
            string strMsg = EosCrypto.Verify(this.strFileName, this.strSigFileName);
            // "NEED" names a certificate none of the stores holds; nothing can be shown then.
            if (strMsg.IndexOf("NEED") != -1)
            {
                MessageBoxEx.Show("Не удалось проверить подпись, так как сертификат подписанта отсутствует в выбранных хранилищах сертификатов!\r\nСообщение об ошибке: " + strMsg + @".", @"Ошибка проверки подписи");
                return false;
            }
            object signInfo = null;
            // signInfo is filled by reference and passed unchanged to FillSignatureTree.
            EosCrypto.GetSignInfo(this.strFileName, this.strSigFileName, ref signInfo);

            // A new form is built on every call, so handlers are never attached twice to the same
            // form.
            this.signatureVerificationResultForm = new SignatureVerificationResultForm(this.bIsAttachedSignature);
            this.signatureVerificationResultForm.SetWindowTitle(this.strResultDialogTitle, this.bResultDialogNeedsSignSelection);
            this.signatureVerificationResultForm.ExtractFileFromSignature += this.signatureVerificationResultForm_ExtractFileFromSignature;
            this.signatureVerificationResultForm.CanDoShowSign += this.signatureVerificationResultForm_CanDoShowSign;
            this.signatureVerificationResultForm.ShowSign += this.signatureVerificationResultForm_ShowSign;
            this.signatureVerificationResultForm.CanDoShowCert2 += this.signatureVerificationResultForm_CanDoShowCert2;
            this.signatureVerificationResultForm.ShowCert2 += this.signatureVerificationResultForm_ShowCert2;
            this.signatureVerificationResultForm.FillSignatureTree(signInfo);
            // StopThread runs after all verification work and just before the modal dialog is
            // shown.
            LoadFormHandler.StopThread();
            this.signatureVerificationResultForm.ShowDialog();
            // Copied once the modal dialog has returned.
            this.iSelectedSignatureIndex = this.signatureVerificationResultForm.iSelectedSignatureIndex;
            // "NEED" was already rejected above, so this is true exactly when "DONE" appears.
            return (strMsg.IndexOf("DONE") != -1);
        }
    }
}
