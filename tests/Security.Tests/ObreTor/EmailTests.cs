using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using global::ObreTor;
using Security.Tests.Support;
using Xunit;
using static Security.Tests.ObreTor.ObreTorSettings;

namespace Security.Tests.ObreTor
{
    /// <summary>
    /// E-mail through MAPIHandler and the MAPI32.DLL stand-in (stubs/Mapi), which writes each message into the
    /// folder MAPI_OUTBOX names: a folder per message with message.txt and the attachments.
    /// </summary>
    [Collection("CryptoService")]
    public class EmailTests
    {
        readonly ServiceFixture service;
        public EmailTests(ServiceFixture service) { this.service = service; }

        static string Outbox(ObreTorSettings settings)
        {
            string outbox = Path.Combine(settings.Dir, "outbox" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("MAPI_OUTBOX", outbox);
            // xunit's shadow copy of ObreTor.exe is where Mono looks for the dllmap's libmapi32.so.
            string shadow = Path.Combine(Path.GetDirectoryName(typeof(ApplicationConfiguration).Assembly.Location), "libmapi32.so");
            if (!File.Exists(shadow))
                File.Copy(Path.Combine(Path.GetDirectoryName(TestRegistry.Exe), "libmapi32.so"), shadow);
            return outbox;
        }

        // The outbox's only message once written (message.txt comes last): the file names in it, sorted.
        static string[] Message(string outbox, out string dir)
        {
            for (DateTime deadline = DateTime.Now.AddSeconds(60); !Directory.Exists(outbox) || !Directory.GetDirectories(outbox).Any(d => File.Exists(Path.Combine(d, "message.txt"))); Thread.Sleep(200))
                Assert.True(DateTime.Now < deadline, "no message in " + outbox);
            dir = Assert.Single(Directory.GetDirectories(outbox));
            return Directory.GetFiles(dir).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal).ToArray();
        }

        // EmailFiles FileName:a FileName2:b gives one message with both attachments.
        [Fact]
        public void EmailFiles_OneMessageWithBothAttachments()
        {
            var settings = new ObreTorSettings(service);
            string outbox = Outbox(settings), a = settings.Doc("a.txt", "Письмо"), b = settings.Doc("b c.sig", "Подпись"), dir;
            Gui.Run(() => Main("EmailFiles", "FileName:" + a, "FileName2:" + b));
            Assert.Equal(new[] { "a.txt", "b c.sig", "message.txt" }, Message(outbox, out dir));
            Assert.Equal("Письмо", File.ReadAllText(Path.Combine(dir, "a.txt")));
            Assert.Equal("Подпись", File.ReadAllText(Path.Combine(dir, "b c.sig")));
            Assert.Equal("Subject: Отправка: a.txt; b c.sig\n\nОтправка:\r\na.txt\r\nb c.sig", File.ReadAllText(Path.Combine(dir, "message.txt")));
        }

        // SignEmail signs with the default profile, then ObreTor starts again (GetStartPath) with /EmailFiles:
        // the document and its detached signature; with a profile that signs attached, the signature alone.
        [Fact]
        public void SignEmail_MailsDocumentAndDetachedSignature_OrTheAttachedSignatureAlone()
        {
            TestRegistry.Run("RegServer");
            var settings = new ObreTorSettings(service, "default_sign_profile=\"0\" default_encrypt_profile=\"3\" default_decrypt_profile=\"4\"");
            var profile = new ProfileConfiguration(settings.ProfileFolder) { iProfileType = 0, strProfileName = "Алиса" };
            profile.signatureParams.strUserCert = service.Alice.CertId;
            Assert.True(profile.WriteProfile());
            string doc = settings.Doc("doc.txt", "Счёт № 9"), sig = doc + ".sig", dir;
            Func<bool> finish = () => Gui.Find<SignForm>() is SignForm form && form.Visible && Field<TabControl>(form, "SignatureMaster").SelectedIndex == 2 && Press(form, "button9");

            string outbox = Outbox(settings);
            Gui.Run(() => Main("MethodName:SignEmail", "FileName:" + Win(doc)), finish, () => Answer("успешно создана", DialogResult.OK));
            Assert.Equal(new[] { "doc.txt", "doc.txt.sig", "message.txt" }, Message(outbox, out dir));
            Assert.Equal(File.ReadAllBytes(sig), File.ReadAllBytes(Path.Combine(dir, "doc.txt.sig")));

            File.Delete(sig);
            profile.signatureParams.bUseAttachedSignature = true;
            Assert.True(profile.WriteProfile());
            outbox = Outbox(settings);
            Gui.Run(() => Main("MethodName:SignEmail", "FileName:" + Win(doc)), finish, () => Answer("успешно создана", DialogResult.OK));
            Assert.Equal(new[] { "doc.txt.sig", "message.txt" }, Message(outbox, out dir));
            Assert.Equal(File.ReadAllBytes(sig), File.ReadAllBytes(Path.Combine(dir, "doc.txt.sig")));
        }

        // A file the mail client cannot attach is reported with the MAPI error code, and no message is sent.
        [Fact]
        public void EmailFiles_MissingAttachment_ShowsTheMapiError()
        {
            var settings = new ObreTorSettings(service);
            string outbox = Outbox(settings), message = null;
            Gui.Run(() => Main("EmailFiles", "FileName:" + Path.Combine(settings.Dir, "нет.txt")),
                () => (message = Gui.MessageText()) != null, () => { Gui.Answer(DialogResult.OK); return true; });
            Assert.Equal("Не удалось открыть окно отправки почтового сообщения! Код ошибки MAPI: 11", message);
            Assert.Empty(Directory.GetDirectories(outbox).Where(d => File.Exists(Path.Combine(d, "message.txt"))));
        }
    }
}
