/*
 * Tells the COM host which file parameters each operation takes, keyed by the same offset command
 * ids that ContextMenuHandler produces. GetParametersOptions subtracts the saved-profile count
 * from the method id to find the built-in command. Any id that matches no listed command is
 * resolved by reading the saved profile with that index and switching on its type. For each
 * parameter, AddParameter nests a small dictionary that holds the file-type flags, the direction
 * flags and an optional marker. The AddDictValue overloads adapt plain strings and dictionaries to
 * the ref-object signature of Scripting.Dictionary.Add.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Scripting;

namespace ObreTor
{
    /// <summary>
    /// Класс возвращает список реализованных в плагине операций и списки параметров, требуемых для каждой из операций,
    /// а также форматы файлов передаваемых параметров 
    /// </summary>
    [ComVisible(true)]
    [Guid("C16D3D53-BA37-4e2d-9DA2-55A9DEC71749")]
    [ProgId("ObreTor.ProfileMetadata")]
    [ComDefaultInterface(typeof(IProfileMetadata))]
    public class ProfileMetadata : IProfileMetadata
    {
        /// <summary>
        /// The values are distinct powers of two so they can be combined. Because the enum is
        /// marked Flags, ToString on FileType.Encrypt | FileType.Sign yields "Encrypt, Sign", and
        /// that string is what gets stored.
        /// </summary>
        [Flags]
        private enum FileType
        {
            Document = 1,
            Encrypt = 2,
            Sign = 4
        }

        /// <summary>
        /// Combined in the same way: In | Out is stored as "In, Out" and marks a file that is both
        /// read and rewritten.
        /// </summary>
        [Flags]
        private enum InOutParameter
        {
            In = 1,
            Out = 2
        }

        /// <summary>
        /// Функция заполняет словарь, который должен содержать список реализованных операций и URI,
        /// по которым можно получить список параметров для каждой из реализованных операций 
        /// </summary>
        /// <param name="iMethodId">Идентификатор необходимой операции</param>
        /// <param name="profileMetadateDictionary">Результирующий словарь со списком реализованных операций и URI,
        /// по которым можно получить список параметров для каждой из реализованных операций</param>
        public void GetParametersOptions(int iMethodId, ref object profileMetadateDictionary)
        {
            // получаем словарь параметров
            Dictionary resultDict = (Dictionary)profileMetadateDictionary;

            //загружаем папку с профилями
            ApplicationConfiguration appConfig = new ApplicationConfiguration();
            // The profile count must be computed the same way as in
            // ContextMenuHandler.GetMenuStructure (last index + 1), or the ids it produced will
            // not decode correctly here.
            ProfileConfiguration profileConfiguration = new ProfileConfiguration(appConfig.ProfileFolder);
            // For example, with last profile index 2 the count is 3. Method id 4 gives 4 - 3 = 1,
            // which is Encrypt. Method id 1 gives -2, which matches no case and goes to the
            // saved-profile branch.
            int profiles = profileConfiguration.GetLastProfileIndex() + 1;

            // заполняем список параметров для различных операций
            switch (iMethodId - profiles)
            {
                // подпись
                case (int)ContextMenuHandler.Command.Sign:
                    {
                        // The document is a required input. The signature file is an optional
                        // output, flagged as optional through the last argument.
                        AddParameter(resultDict, "Parameter1", FileType.Document, InOutParameter.In, false);
                        AddParameter(resultDict, "Parameter2", FileType.Sign, InOutParameter.Out, true);
                        break;
                    }
                // шифрование
                case (int)ContextMenuHandler.Command.Encrypt:
                    {
                        AddParameter(resultDict, "Parameter1", FileType.Document, InOutParameter.In, false);
                        AddParameter(resultDict, "Parameter2", FileType.Encrypt, InOutParameter.Out, true);
                        break;
                    }
                // расшифровывание
                case (int)ContextMenuHandler.Command.Decrypt:
                    {
                        AddParameter(resultDict, "Parameter1", FileType.Encrypt, InOutParameter.In, false);
                        AddParameter(resultDict, "Parameter2", FileType.Document, InOutParameter.Out, true);
                        break;
                    }
                // проверка подписи
                case (int)ContextMenuHandler.Command.Verify:
                    {
                        // For Verify, the signature comes first as a required input and the signed
                        // document follows as an optional input, so a detached signature can name
                        // its document.
                        AddParameter(resultDict, "Parameter1", FileType.Sign, InOutParameter.In, false);
                        AddParameter(resultDict, "Parameter2", FileType.Document, InOutParameter.In, true);
                        break;
                    }
                // подписать и зашифровать
                case (int)ContextMenuHandler.Command.SignAndEncrypt:
                    {
                        AddParameter( resultDict, "Parameter1", FileType.Document, InOutParameter.In, false );
                        AddParameter( resultDict, "Parameter2", FileType.Encrypt | FileType.Sign,
                                                                InOutParameter.Out, true );
                        break;
                    }
                // расшифровать и проверить подпись
                case (int)ContextMenuHandler.Command.DecryptAndVerify:
                    {
                        // A single optional input that is both encrypted and signed. No output
                        // file is described.
                        AddParameter( resultDict, "Parameter1", FileType.Encrypt | FileType.Sign,
                                                                InOutParameter.In, true );
                        break;
                    }
                // дополнить подпись
                case (int)ContextMenuHandler.Command.AddSign:
                    {
                        // Both AddSign and CoSign read and rewrite a required existing signature
                        // file (In | Out). The source document is optional.
                        AddParameter( resultDict, "Parameter1", FileType.Document, InOutParameter.In, true );
                        AddParameter( resultDict, "Parameter2", FileType.Sign, InOutParameter.In | InOutParameter.Out,
                                      false );
                        break;
                    }
                // заверить подпись
                case (int)ContextMenuHandler.Command.CoSign:
                    {
                        AddParameter( resultDict, "Parameter1", FileType.Document, InOutParameter.In, true );
                        AddParameter( resultDict, "Parameter2", FileType.Sign, InOutParameter.In | InOutParameter.Out,
                                      false );
                        break;
                    }
                // конвертировать формат подписи
                case (int)ContextMenuHandler.Command.ConvertSignType:
                    {
                        // Signature conversion takes only the signature file as a required input.
                        AddParameter( resultDict, "Parameter1", FileType.Sign, InOutParameter.In, false );
                        break;
                    }
                // подписать и отправить по email
                case (int)ContextMenuHandler.Command.SignEmail:
                    {
                        AddParameter( resultDict, "Parameter1", FileType.Document, InOutParameter.In, false );
                        AddParameter( resultDict, "Parameter2", FileType.Sign, InOutParameter.Out, true );
                        break;
                    }
                // настройки приложения и удаление профиля параметров не имеют
                case (int)ContextMenuHandler.Command.Settings:
                // Settings and DeleteProfile add nothing, so the dictionary is returned with the
                // contents it came in with.
                case (int)ContextMenuHandler.Command.DeleteProfile:
                    {
                        break;
                    }
                // операция, заданная сохраненным профилем
                default:
                    {
                        // Reached for saved-profile ids (a negative difference) and also for any
                        // built-in offset without a case here, such as the EncryptEmail or
                        // DecryptCB offsets. In every such case the raw iMethodId, not the
                        // difference, is used as the profile index.
                        profileConfiguration.ReadProfileByIndex(iMethodId);
                        // The stored profile type is compared with Command values. A type with no
                        // case below adds no parameters.
                        switch (profileConfiguration.iProfileType)
                        {
                            case (int)ContextMenuHandler.Command.Sign:
                                {
                                    AddParameter(resultDict, "Parameter1", FileType.Document, InOutParameter.In, false);
                                    AddParameter(resultDict, "Parameter2", FileType.Sign, InOutParameter.Out, true);
                                    break;
                                }
                            case (int)ContextMenuHandler.Command.Encrypt:
                                {
                                    AddParameter(resultDict, "Parameter1", FileType.Document, InOutParameter.In, false);
                                    AddParameter(resultDict, "Parameter2", FileType.Encrypt, InOutParameter.Out, true);
                                    break;
                                }
                            case (int)ContextMenuHandler.Command.Decrypt:
                                {
                                    AddParameter(resultDict, "Parameter1", FileType.Encrypt, InOutParameter.In, false);
                                    AddParameter(resultDict, "Parameter2", FileType.Document, InOutParameter.Out, true);
                                    break;
                                }
                            case (int)ContextMenuHandler.Command.Verify:
                                {
                                    AddParameter(resultDict, "Parameter1", FileType.Sign, InOutParameter.In, false);
                                    AddParameter(resultDict, "Parameter2", FileType.Document, InOutParameter.In, true);
                                    break;
                                }
                            case (int)ContextMenuHandler.Command.SignAndEncrypt:
                                {
                                    AddParameter( resultDict, "Parameter1", FileType.Document, InOutParameter.In, false );
                                    AddParameter( resultDict, "Parameter2", FileType.Encrypt | FileType.Sign,
                                                                            InOutParameter.Out, true );
                                    break;
                                }
                            case (int)ContextMenuHandler.Command.DecryptAndVerify:
                                {
                                    AddParameter( resultDict, "Parameter1", FileType.Encrypt | FileType.Sign,
                                                                            InOutParameter.In, true );
                                    break;
                                }
                            // AddSign and CoSign share one parameter layout, matching their
                            // separate cases in the outer switch.
                            case (int)ContextMenuHandler.Command.AddSign:
                            case (int)ContextMenuHandler.Command.CoSign:
                                {
                                    AddParameter( resultDict, "Parameter1", FileType.Document, InOutParameter.In, true );
                                    AddParameter( resultDict, "Parameter2", FileType.Sign, InOutParameter.In | InOutParameter.Out,
                                                  false );
                                    break;
                                }
                        }
                        break;
                    }
            }

            // resultDict is the same object that was cast from the argument, so this assignment
            // hands back the dictionary that was filled in place.
            profileMetadateDictionary = resultDict;
        }

        /// <summary>
        /// Добавляет в заданный список параметр типа "Parameter1" или "Parameter2"
        /// </summary>
        /// <param name="dict">Список параметров</param>
        /// <param name="parameter">Имя параметра</param>
        /// <param name="fileType">Тип файла</param>
        /// <param name="inOut">Входящий/Исходящий параметр</param>
        /// <param name="optional">Является ли параметр необязательным?</param>
        private static void AddParameter(Dictionary dict, string parameter, FileType fileType, InOutParameter inOut, bool optional)
        {
            // Builds a child dictionary for one parameter and stores it under the parameter name.
            // Adding the same parameter name twice to dict raises an error from
            // Scripting.Dictionary.Add.
            Scripting.Dictionary parameterDict = new Scripting.Dictionary();

            AddDictValue(parameterDict, "FileType", fileType.ToString());
            AddDictValue(parameterDict, "InOut", inOut.ToString());
            // The "Optional" key is added only when optional is true. Its value is always empty,
            // so a reader learns optionality from whether the key exists.
            if (optional)
                AddDictValue(parameterDict, "Optional", "");

            AddDictValue(dict, parameter, parameterDict);
        }

        private static void AddDictValue(Dictionary dest, string key, Dictionary value)
        {
            // Dictionary.Add takes its key and value by ref as object, so both are first copied
            // into object locals.
            object keyArg = key, valueArg = value;
            dest.Add(ref keyArg, ref valueArg);
        }

        private static void AddDictValue(Dictionary dest, string key, string value)
        {
            object keyArg = key, valueArg = value;
            dest.Add(ref keyArg, ref valueArg);
        }
    }
}
