/*
 * Converts a signature file between attached and detached form, asking for file paths through
 * standard file dialogs. Convert initializes the crypto object, asks it for the signature type,
 * and takes one of two branches. An "Attached" signature is split into a detached signature file
 * and a data file. Any other type is joined with an existing data file into an attached signature.
 * The form has no controls of its own and only hosts Convert.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Security.Cryptography.X509Certificates;

using EOSCrypto;
using EOSPKILib;

namespace ObreTor
{
    /// <summary>
    /// Форма конвертирования подписи
    /// </summary>
    public class ConvertSignForm : Form
    {
        private System.ComponentModel.IContainer components = null;

        private PKIClass EosPKI = new PKIClass();
        /// <summary>
        /// Crypto object that Convert initializes on every call before asking for the signature
        /// type or converting.
        /// </summary>
        private Crypto2Class EosCrypto = new Crypto2Class();
    
        public ConvertSignForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Конвертирует формат подписи из аттачед в деаттачед и обратно
        /// </summary>
        /// <param name="cryptoInitStr">Строка инициализации СКЗИ</param>
        /// <param name="sigFileName">Имя файла подписи</param>
        public void Convert(string cryptoInitStr, string sigFileName)
        {
            try
            {
                // Must run before GetSignType and the attach or detach calls.
                EosCrypto.Init2(cryptoInitStr);

                // Exact, case-sensitive match: any other result, including an unrecognized type,
                // takes the detached-to-attached branch.
                if(EosCrypto.GetSignType(sigFileName) == "Attached")
                {
                    //Аттачед в деаттачед

                    //выбрать имя файла для деаттачед
                    string strDetachedSignName = System.IO.Path.GetFileNameWithoutExtension(sigFileName) + "_detached.sig";

                    //SaveFileDialog
                    SaveFileDialog saveFileDialog = new SaveFileDialog();
                    // The suggested name keeps the source base name with a suffix, e.g.
                    // "C:\docs\a.sig" gives "a_detached.sig", shown in the source's folder.
                    saveFileDialog.OverwritePrompt = true;
                    saveFileDialog.Title = "Сохранение файла отсоединенной подписи";
                    saveFileDialog.FileName = strDetachedSignName;
                    saveFileDialog.InitialDirectory = Path.GetDirectoryName(sigFileName);

                    // Cancelling either save dialog ends Convert without deleting or writing
                    // anything.
                    if (saveFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        strDetachedSignName = saveFileDialog.FileName;

                        string strDataName = "";
                        
                        //SaveFileDialog для файла содержащего отсоединенные данные
                        SaveFileDialog saveDataFileDialog = new SaveFileDialog();
                        saveDataFileDialog.OverwritePrompt = true;
                        saveDataFileDialog.Title = "Сохранение файла данных";
                        saveDataFileDialog.InitialDirectory = Path.GetDirectoryName(sigFileName);

                        if (saveDataFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                        {
                            strDataName = saveDataFileDialog.FileName;

                            //удалить файлы, в которые будут сохраняться данные
                            File.Delete(strDetachedSignName);
                            // The user already confirmed overwriting in the dialogs, so both
                            // targets are cleared before DetachSignature writes them. File.Delete
                            // does nothing for a path that does not exist.
                            File.Delete(strDataName);
                           
                            // Argument order is source signature, detached signature output, then
                            // data output.
                            EosCrypto.DetachSignature(sigFileName, strDetachedSignName, strDataName);
                                                
                            MessageBoxEx.Show("Файл подписи успешно конвертирован. ");
                        }
                    }
                }
                else
                {
                    //Деаттачед в аттачед

                    //выбрать имя файла для аттачед
                    string strAttachedSignName = System.IO.Path.GetFileNameWithoutExtension(sigFileName) + "_attached.sig";

                    string strDataName;
                    //OpenFileDialog для файла содержащего отсоединенные данные
                    OpenFileDialog openDataFileDialog = new OpenFileDialog();
                    openDataFileDialog.InitialDirectory = Path.GetDirectoryName(sigFileName);                    
                    openDataFileDialog.Title = "Укажите файл подписанных данных";
                    // The dialog only accepts a data file that already exists.
                    openDataFileDialog.CheckFileExists = true;

                    if (openDataFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    { 
                        strDataName = openDataFileDialog.FileName;

                        //SaveFileDialog
                        SaveFileDialog saveFileDialog = new SaveFileDialog();
                        saveFileDialog.OverwritePrompt = true;
                        saveFileDialog.Title = "Сохранение файла присоединенной подписи";
                        saveFileDialog.FileName = strAttachedSignName;
                        saveFileDialog.InitialDirectory = Path.GetDirectoryName(sigFileName);                    

                        // Cancelling here or in the data dialog leaves every file untouched.
                        if (saveFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                        {
                            strAttachedSignName = saveFileDialog.FileName;
                                                           
                            //в файл для аттачед сохраняем
                           
                            //удалить файл, в которые будет сохраняться подпись
                            File.Delete(strAttachedSignName);
                            
                            // Argument order differs from DetachSignature: detached signature,
                            // data file, then attached output.
                            EosCrypto.AttachSignature(sigFileName, strDataName, strAttachedSignName);

                            MessageBoxEx.Show("Файл подписи успешно конвертирован.");
                        }
                    }
                }

            }
            catch(Exception ex)
            {
                // Failures from Init2, the crypto calls or File.Delete are shown as message text
                // only, and Convert returns normally.
                MessageBoxEx.Show(ex.Message);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Sets up only the container and the title; no controls are added.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Text = "ConvertSignForm";
        }
    }
}
