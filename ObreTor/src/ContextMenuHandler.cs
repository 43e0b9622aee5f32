/*
 * Publishes a COM-visible context-menu handler that describes the file menu as nested
 * Scripting.Dictionary objects and lets script callers run the signing and encryption operations
 * directly. GetMenuStructure reads the application and profile configuration on each call. Each
 * built-in command id is offset by the number of saved profiles, so ids below that count stay free
 * for saved profiles and ProfileMetadata can decode an id by subtracting the same count. Each
 * operation method turns its arguments into "Key:value" strings and flags, then passes them to
 * Program.Main with the MethodId returned by the matching GetDefault…Command call.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Scripting;

namespace ObreTor
{
    /// <summary>
    /// Реализует обработчик контекстного меню
    /// </summary>
    [ComVisible(true)]
    [Guid("42C079D1-AFEB-47a7-817D-F79BAF64FDB9")]
    [ProgId("ObreTor.ContextMenuHandler")]
    [ComDefaultInterface(typeof(IContextMenuHandler))]
    public class ContextMenuHandler : IContextMenuHandler
    {
        /// <summary>
        /// Implicit numbering after None = -1 gives Sign 0, Encrypt 1, Decrypt 2, Verify 3, up to
        /// DecryptCB 14. These values are offsets rather than final ids: the menu adds the
        /// saved-profile count to each one. For example, with 3 saved profiles Verify is sent as 3
        /// + 3 = 6.
        /// </summary>
        public enum Command
        {
            None = -1,
            Sign,
            Encrypt,
            Decrypt,
            Verify,
            SignAndEncrypt,
            DecryptAndVerify,
            AddSign,
            CoSign,
            Settings,
            DeleteProfile,
            SignEmail,
            EncryptEmail,
            SignEncryptEmail,
            ConvertSignType,
            DecryptCB
        }

        /// <summary>
        /// Holds the ThrowExceptions setting. When it is true, every operation method below appends
        /// the bare "ThrowExceptions" flag to the arguments it passes to Program.Main.
        /// </summary>
        private bool _bThrowExceptions;

        public bool ThrowExceptions
        {
            get { return _bThrowExceptions; }
            set { _bThrowExceptions = value; }
        }


        /// <summary>
        /// Fills the caller's dictionary, which must be a Scripting.Dictionary or the casts below
        /// throw. Each key is a menu label, a separator key or a count, and each value is a command
        /// id offset by the profile count. The submenu is built first and nested under one
        /// top-level key. Three modes pick the entries: full, remote (EnableRemoteMode) and no
        /// plugin installed.
        /// </summary>
        public void GetMenuStructure(ref object menuStructureDictionary)
        {
            bool noPluginInstalled = false;
            // определяем была ли установлена плагин
            ApplicationConfiguration appConfig = new ApplicationConfiguration();
            // An empty ProfileFolder is treated as "no plugin installed". In that mode the submenu
            // keeps only the Settings and DeleteProfile entries, and the top level keeps only the
            // nested submenu and the ActiveOnVerbsOnly key.
            if (appConfig.ProfileFolder == "")
                noPluginInstalled = true;
            //загружаем папку с профилями
            ProfileConfiguration profileConfiguration = new ProfileConfiguration(appConfig.ProfileFolder);

            // меню создания подписи
            int profiles = profileConfiguration.GetLastProfileIndex() + 1;

            // The submenu is filled completely before it is added to the top-level dictionary as a
            // value.
            Dictionary cryptoproSubMenu = new Dictionary();

            object key, value;
            key = "NumberOfItems";
            // The count depends on the mode. In full mode, 12 is the 11 submenu entries added
            // below plus this NumberOfItems key. The no-plugin check comes after the remote check,
            // so it takes precedence when both apply.
            value = 12;
            if ( appConfig.EnableRemoteMode )
            {
                value = 5;
            }
            if ( noPluginInstalled )
            {
                value = 2;
            }
            ((IDictionary)cryptoproSubMenu).Add(ref key, ref value);

            // Adding to and countersigning an existing signature are offered only when remote mode
            // is off and the plugin is installed.
            if (!appConfig.EnableRemoteMode && !noPluginInstalled)
            {
                key = "Добавить ЭП к существующей";
                value = Command.AddSign + profiles;
                ((IDictionary)cryptoproSubMenu).Add(ref key, ref value);

                key = "Заверить выбранную ЭП";
                value = Command.CoSign + profiles;
                ((IDictionary)cryptoproSubMenu).Add(ref key, ref value);
                
                // Each separator gets its own key (Flag1, Flag2, Flag6, …) because
                // Scripting.Dictionary.Add raises an error on a duplicate key, even though every
                // separator has the same "MF_SEPARATOR" value.
                key = "Flag1";
                value = "MF_SEPARATOR";
                ((IDictionary)cryptoproSubMenu).Add(ref key, ref value);
            }
            

            if (!appConfig.EnableRemoteMode && !noPluginInstalled)
            {
                key = "Подписать и зашифровать файл";
                value = Command.SignAndEncrypt + profiles;
                ((IDictionary)cryptoproSubMenu).Add(ref key, ref value);

                key = "Подписать и зашифровать файл и отправить по e-mail";
                value = Command.SignEncryptEmail + profiles;
                ((IDictionary)cryptoproSubMenu).Add(ref key, ref value);

                key = "Расшифровать и проверить подпись";
                value = Command.DecryptAndVerify + profiles;
                ((IDictionary)cryptoproSubMenu).Add(ref key, ref value);

                key = "Flag2";
                value = "MF_SEPARATOR";
                ((IDictionary)cryptoproSubMenu).Add(ref key, ref value);
            }

            // Converting the signature type stays available in remote mode. It is hidden only when
            // no plugin is installed.
            if (!noPluginInstalled)
            {
                key = "Изменить тип подписи";
                value = Command.ConvertSignType + profiles;
                ((IDictionary)cryptoproSubMenu).Add(ref key, ref value);

                key = "Flag6";
                value = "MF_SEPARATOR";
                ((IDictionary)cryptoproSubMenu).Add(ref key, ref value);
            }

            // Settings and DeleteProfile are added in every mode.
            key = "Настройки приложения";
            value = Command.Settings + profiles;
            ((IDictionary)cryptoproSubMenu).Add(ref key, ref value);

            key = "Удалить профиль";
            value = Command.DeleteProfile + profiles;
            ((IDictionary)cryptoproSubMenu).Add(ref key, ref value); 

            key = "NumberOfItems";
            // The top-level count equals the number of keys the top dictionary ends up with,
            // including this key. Full mode gives 10 entries plus 1 = 11. Remote mode gives
            // Verify, Flag4, the submenu and ActiveOnVerbsOnly plus 1 = 5. No-plugin mode gives
            // the submenu and ActiveOnVerbsOnly plus 1 = 3.
            value = 11;
            if (appConfig.EnableRemoteMode)
            {
                value = 5;
            }
            if (noPluginInstalled)
            {
                value = 3;
            }
            ((IDictionary)(Dictionary)menuStructureDictionary).Add(ref key, ref value);

            // The plain sign and encrypt entries, and their e-mail variants, appear only in full
            // mode.
            if (!appConfig.EnableRemoteMode && !noPluginInstalled)
            {
                key = "Подписать файл";
                value = Command.Sign + profiles;
                ((IDictionary)(Dictionary)menuStructureDictionary).Add(ref key, ref value);

                key = "Подписать файл и отправить по e-mail";
                value = Command.SignEmail + profiles;
                ((IDictionary)(Dictionary)menuStructureDictionary).Add(ref key, ref value);

                key = "Зашифровать файл";
                value = Command.Encrypt + profiles;
                ((IDictionary)(Dictionary)menuStructureDictionary).Add(ref key, ref value);

                key = "Зашифровать файл и отправить по e-mail";
                value = Command.EncryptEmail + profiles;
                ((IDictionary)(Dictionary)menuStructureDictionary).Add(ref key, ref value);

                key = "Flag5";
                value = "MF_SEPARATOR";
                ((IDictionary)(Dictionary)menuStructureDictionary).Add(ref key, ref value);
            }

            // Verify appears whenever the plugin is installed, including remote mode. Decrypt is
            // additionally limited to non-remote mode.
            if (!noPluginInstalled)
            {
                key = "Проверить подпись";
                value = Command.Verify + profiles;
                ((IDictionary)(Dictionary)menuStructureDictionary).Add(ref key, ref value);

                if (!appConfig.EnableRemoteMode)
                {
                    key = "Расшифровать файл";
                    value = Command.Decrypt + profiles;
                    ((IDictionary)(Dictionary)menuStructureDictionary).Add(ref key, ref value);
                }

                key = "Flag4";
                value = "MF_SEPARATOR";
                ((IDictionary)(Dictionary)menuStructureDictionary).Add(ref key, ref value);
            }

            // The submenu built above becomes the value of this key, so the menu consumer reads it
            // as a nested dictionary rather than as a command id.
            key = "КАРМА";
            value = cryptoproSubMenu;
            ((IDictionary)(Dictionary)menuStructureDictionary).Add(ref key, ref value);
            // конец меню
            key = "ActiveOnVerbsOnly";
            // This key is added last and is always true, in every mode.
            value = true;
            ((IDictionary)(Dictionary)menuStructureDictionary).Add(ref key, ref value);
        }


        /// <summary>
        /// Returns Program.GetStartPath() unchanged.
        /// </summary>
        public string GetStartPath()
        {
            return Program.GetStartPath();
        }


        public void GetCommandString(ref object menuStructureDictionary)
        {
            
        }


        /// <summary>
        /// Each GetDefault…Command method maps one operation type to the command id that
        /// Program.GetOperationDefaultCommand chooses for it. The script operations below use these
        /// ids as their MethodId argument.
        /// </summary>
        public uint GetDefaultSignCommand()
        {
            return Program.GetOperationDefaultCommand(Program.OperationType.Sign);
        }

        public uint GetDefaultAddSignCommand()
        {
            return Program.GetOperationDefaultCommand(Program.OperationType.AddSign);
        }

        public uint GetDefaultCoSignCommand()
        {
            return Program.GetOperationDefaultCommand(Program.OperationType.CoSign);
        }

        public uint GetDefaultVerifyCommand()
        {
            return Program.GetOperationDefaultCommand(Program.OperationType.Verify);
        }

        public uint GetDefaultEncryptCommand()
        {
            return Program.GetOperationDefaultCommand(Program.OperationType.Encrypt);
        }

        public uint GetDefaultDecryptCommand()
        {
            return Program.GetOperationDefaultCommand(Program.OperationType.Decrypt);
        }

        public uint GetDefaultSignAndEncryptCommand()
        {
            return Program.GetOperationDefaultCommand(Program.OperationType.SignAndEncrypt);
        }

        public uint GetDefaultDecryptAndVerifyCommand()
        {
            return Program.GetOperationDefaultCommand(Program.OperationType.DecryptAndVerify);
        }


        /// <summary>
        /// Signs FileName with the default sign command and writes the result to SignFileName. The
        /// "BlockAttachedCheckbox" flag is always sent, and "ForceAttached" is added only when
        /// IsAttached is true.
        /// </summary>
        public void SignWithDefaultProfile(string FileName, string SignFileName, bool IsAttached)
        {
            List<string> opStrings = new List<string>(0);
            opStrings.Add("MethodId:" + GetDefaultSignCommand());
            opStrings.Add("FileName:" + FileName);
            opStrings.Add("FileName2:" + SignFileName);
            opStrings.Add("BlockAttachedCheckbox");

            if (IsAttached)
                opStrings.Add("ForceAttached");

            if (_bThrowExceptions)
                opStrings.Add("ThrowExceptions");

            Program.Main(opStrings.ToArray());
        }

        /// <summary>
        /// The argument slots are swapped compared with the other methods: the signature goes in
        /// "FileName" and the signed document goes in "FileName2". This matches the Verify
        /// parameter order in ProfileMetadata, where Parameter1 is the signature and Parameter2 is
        /// the document.
        /// </summary>
        public void VerifySignature(string FileName, string SignFileName, bool IgnoreSignatureExtension)
        {
            List<string> opStrings = new List<string>(0);
            opStrings.Add("MethodId:" + GetDefaultVerifyCommand());
            opStrings.Add("FileName2:" + FileName);
            opStrings.Add("FileName:" + SignFileName);

            if (IgnoreSignatureExtension)
                opStrings.Add("IgnoreExtension");

            if (_bThrowExceptions)
                opStrings.Add("ThrowExceptions");

            Program.Main(opStrings.ToArray());
        }


        public void Encrypt(string FileName, string ResultFileName)
        {
            List<string> opStrings = new List<string>(0);
            opStrings.Add("MethodId:" + GetDefaultEncryptCommand());
            opStrings.Add("FileName:" + FileName);
            opStrings.Add("FileName2:" + ResultFileName);

            if (_bThrowExceptions)
                opStrings.Add("ThrowExceptions");

            Program.Main(opStrings.ToArray());
        }

        /// <summary>
        /// Sends the encrypted input as "FileName" and the decrypted output as "FileName2".
        /// "IgnoreExtension" is added only when the caller asks for it.
        /// </summary>
        public void Decrypt(string FileName, string ResultFileName, bool IgnoreContainerExtension)
        {
            List<string> opStrings = new List<string>(0);
            opStrings.Add("MethodId:" + GetDefaultDecryptCommand());
            opStrings.Add("FileName:" + FileName);
            opStrings.Add("FileName2:" + ResultFileName);

            if (IgnoreContainerExtension)
                opStrings.Add("IgnoreExtension");

            if (_bThrowExceptions)
                opStrings.Add("ThrowExceptions");

            Program.Main(opStrings.ToArray());
        }


        public void SignAndEncrypt(string FileName, string ResultFileName)
        {
            List<string> opStrings = new List<string>(0);
            opStrings.Add("MethodId:" + GetDefaultSignAndEncryptCommand());
            opStrings.Add("FileName:" + FileName);
            opStrings.Add("FileName2:" + ResultFileName);

            if (_bThrowExceptions)
                opStrings.Add("ThrowExceptions");

            Program.Main(opStrings.ToArray());
        }

        /// <summary>
        /// Only one file is passed, as "FileName", with no output name. This matches the single
        /// Parameter1 that ProfileMetadata declares for DecryptAndVerify.
        /// </summary>
        public void DecryptAndVerify(string EncryptedSignFileName, bool IgnoreContainerExtension)
        {
            List<string> opStrings = new List<string>(0);
            opStrings.Add("MethodId:" + GetDefaultDecryptAndVerifyCommand());
            opStrings.Add("FileName:" + EncryptedSignFileName);

            if (IgnoreContainerExtension)
                opStrings.Add("IgnoreExtension");

            if (_bThrowExceptions)
                opStrings.Add("ThrowExceptions");

            Program.Main(opStrings.ToArray());
        }
    }
}
