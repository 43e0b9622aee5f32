using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace ObreTor
{
    /// <summary>
    /// Opens the default mail client's new-message window (Simple MAPI, MAPISendMail with
    /// MAPI_DIALOG) with the added files attached.
    /// </summary>
    public class MAPIHandler
    {
        private const int MAPI_LOGON_UI = 0x00000001;
        private const int MAPI_DIALOG = 0x00000008;
        private const int SUCCESS_SUCCESS = 0;
        private const int MAPI_USER_ABORT = 1;

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        private class MapiMessage
        {
            public int reserved;
            public string subject;
            public string noteText;
            public string messageType;
            public string dateReceived;
            public string conversationID;
            public int flags;
            public IntPtr originator;
            public int recipCount;
            public IntPtr recips;
            public int fileCount;
            public IntPtr files;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        private class MapiFileDesc
        {
            public int reserved;
            public int flags;
            public int position;
            public string path;
            public string name;
            public IntPtr type;
        }

        [DllImport("MAPI32.DLL", CharSet = CharSet.Ansi)]
        private static extern int MAPISendMail(IntPtr sess, IntPtr hwnd, MapiMessage message, int flg, int rsv);

        private List<string> attachments = new List<string>(0);

        public void AddAttachment(string strFileName)
        {
            attachments.Add(strFileName);
        }

        public int SendMailPopup(string strSubject, string strBody)
        {
            MapiMessage msg = new MapiMessage();
            msg.subject = strSubject;
            msg.noteText = strBody;

            int size = Marshal.SizeOf(typeof(MapiFileDesc));
            IntPtr files = attachments.Count > 0 ? Marshal.AllocHGlobal(attachments.Count * size) : IntPtr.Zero;
            try
            {
                for (int i = 0; i < attachments.Count; i++)
                {
                    MapiFileDesc file = new MapiFileDesc();
                    file.position = -1;
                    file.path = attachments[i];
                    file.name = Path.GetFileName(attachments[i]);
                    Marshal.StructureToPtr(file, new IntPtr(files.ToInt64() + i * size), false);
                }
                msg.fileCount = attachments.Count;
                msg.files = files;

                int result;
                try
                {
                    result = MAPISendMail(IntPtr.Zero, IntPtr.Zero, msg, MAPI_LOGON_UI | MAPI_DIALOG, 0);
                }
                catch (Exception ex)
                {
                    MessageBoxEx.Show("Не удалось открыть окно отправки почтового сообщения!\r\nСообщение об ошибке: " + ex.Message,
                                      "Ошибка отправки по e-mail");
                    return -1;
                }
                if (result != SUCCESS_SUCCESS && result != MAPI_USER_ABORT)
                {
                    MessageBoxEx.Show("Не удалось открыть окно отправки почтового сообщения! Код ошибки MAPI: " + result.ToString(),
                                      "Ошибка отправки по e-mail");
                }
                return result;
            }
            finally
            {
                if (files != IntPtr.Zero)
                {
                    for (int i = 0; i < attachments.Count; i++)
                    {
                        Marshal.DestroyStructure(new IntPtr(files.ToInt64() + i * size), typeof(MapiFileDesc));
                    }
                    Marshal.FreeHGlobal(files);
                }
            }
        }
    }
}
