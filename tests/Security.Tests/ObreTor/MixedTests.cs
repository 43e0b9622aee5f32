/*
 * Exercises ObreTor's combined operations end to end: sign-and-encrypt followed by
 * decrypt-and-verify through Program.Main, and a direct DecryptAndVerifyFile call on a container
 * whose signer cannot be found. Each test writes its profiles and settings through
 * ObreTorSettings, drives the windows with Gui.Run steps and checks results with a separate crypto
 * object. It compares temp-folder listings taken before and after to check that no decrypted plain
 * text is left there. Texts and Nodes collect every string of a window so that a signer's name can
 * be searched for.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using global::ObreTor;
using Security.Tests.Support;
using Xunit;
using static Security.Tests.ObreTor.ObreTorSettings;

namespace Security.Tests.ObreTor
{
    [Collection("CryptoService")]
    public class MixedTests
    {
        readonly ServiceFixture service;
        public MixedTests(ServiceFixture service) { this.service = service; }

        // MethodName:SignAndEncrypt with the default profiles (attached signature by Alice, encrypted to
        // Bob), then MethodName:DecryptAndVerify on its result with Bob's default decryption profile.
        [Fact]
        public void SignAndEncrypt_ThenDecryptAndVerify_ShowsTheSigner()
        {
            var settings = new ObreTorSettings(service);
            int sign = settings.Profile(ProfileConfiguration.ProfileTypes.SignProfile, "Подпись", p => { p.signatureParams.bUseAttachedSignature = true; p.signatureParams.strUserCert = service.Alice.CertId; });
            int encrypt = settings.Profile(ProfileConfiguration.ProfileTypes.EncryptProfile, "Для Боба", p => { p.encryptionParams.strUserCert = service.Alice.CertId; p.encryptionParams.strRecepientCertificatesList.Add(service.Bob.CertId); });
            int decrypt = settings.Profile(ProfileConfiguration.ProfileTypes.DecryptProfile, "Боб", p => p.decryptionParams.strUserCert = service.Bob.CertId);
            // Rewritten after the profiles exist, since their indices are only known once they are
            // written.
            settings.Settings($"default_sign_profile=\"{sign}\" default_encrypt_profile=\"{encrypt}\" default_decrypt_profile=\"{decrypt}\"");
            string doc = settings.Doc("order.txt", "Приказ № 12");

            EncryptionForm form = null;
            Gui.Run(() => Main("MethodName:SignAndEncrypt", "FileName:" + Win(doc)),
                () => (form = Gui.Find<EncryptionForm>()) != null && form.Visible && Press(form, "button17"),
                () => Answer("успешно создан", DialogResult.OK));
            string enc = doc + ".sig.enc";
            // The intermediate signature is not left beside the document; only the encrypted
            // result remains.
            Assert.False(File.Exists(doc + ".sig"));
            // Decryption works on a copy, so the original container is still there for the
            // DecryptAndVerify run below.
            string copy = enc + ".copy", content = doc + ".out";
            File.Copy(enc, copy);
            var crypto = settings.Crypto();
            crypto.Decrypt2(copy, service.Bob.CertId);
            Assert.Equal("Attached", crypto.GetSignType(copy));
            // The attached"<path>" form names where the signed content goes; the next line reads
            // it back from there.
            Assert.Equal("DONE Valid", crypto.Verify(copy, "attached\"" + content + "\""));
            Assert.Equal("Приказ № 12", File.ReadAllText(content));

            // Temp files that exist before the run; any new one holding the document's text would
            // mean decrypted content was left behind.
            var before = Directory.GetFiles(Path.GetTempPath()).ToList();
            Gui.Run(() => Main("MethodName:DecryptAndVerify", "FileName:" + Win(enc)),
                () =>
                {
                    var result = Gui.Find<SignatureVerificationResultForm>();
                    // Returning false keeps Gui.Run polling until the results window is up;
                    // closing the window lets Main return.
                    if (result == null || !result.Visible) return false;
                    Assert.Contains(Texts(result), t => t.Contains("Alice"));
                    result.Close();
                    return true;
                });
            Assert.Empty(Directory.GetFiles(Path.GetTempPath()).Except(before).Where(f => File.ReadAllText(f).Contains("Приказ")));
        }

        // DecryptAndVerify on a container whose signer's certificate is in no store: the message, false, and no
        // decrypted file left behind.
        [Fact]
        public void DecryptAndVerify_SignerInNoStore_ReturnsFalse_LeavesNoFile()
        {
            var settings = new ObreTorSettings(service);
            int decrypt = settings.Profile(ProfileConfiguration.ProfileTypes.DecryptProfile, "Алиса", p => p.decryptionParams.strUserCert = service.Alice.CertId);
            // With one profile (last index 0), 2 and 3 mean no default sign or encrypt profile.
            settings.Settings($"default_sign_profile=\"2\" default_encrypt_profile=\"3\" default_decrypt_profile=\"{decrypt}\"");
            // Dave signs (no certificate in the signature) from a store made just for it, then it is removed.
            string enc = settings.Doc("dave.txt.sig.enc", "Письмо Дейва");
            string store = Directory.CreateDirectory(Path.Combine(service.StoreRoot, "sscu", "Dave" + System.Guid.NewGuid().ToString("N"))).FullName;
            File.Copy(Path.Combine(service.WorkDir, "certs", "dave-nopass.pfx"), Path.Combine(store, "dave.pfx"));
            // The copied store lets Sign2 find Dave's key; deleting it right after means
            // verification can no longer find the signer's certificate.
            settings.Crypto().Sign2(enc, enc, service.Dave.CertId, 1, 0, "", "", 0, 0);
            Directory.Delete(store, true);
            settings.Encrypt(enc, service.Alice);

            var before = Directory.GetFiles(Path.GetTempPath()).ToList();
            // Starts as true, so the false asserted below must come from the call.
            bool verified = true;
            Gui.Run(() => verified = MixedOperations.DecryptAndVerifyFile(Win(enc), false, false),
                () => Answer("сертификат подписанта отсутствует", DialogResult.OK));
            Assert.False(verified);
            Assert.Empty(Directory.GetFiles(Path.GetTempPath()).Except(before).Where(f => File.ReadAllText(f).Contains("Письмо Дейва")));
        }

        static IEnumerable<string> Texts(Control control)
        {
            // Gathers the control's own text, tree node texts and tooltips and every ListView
            // subitem, then recurses into child controls depth first.
            IEnumerable<string> own = new[] { control.Text };
            if (control is TreeView)
                own = own.Concat(Nodes(((TreeView)control).Nodes));
            if (control is ListView)
                own = own.Concat(((ListView)control).Items.Cast<ListViewItem>().SelectMany(i => i.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text)));
            return own.Concat(control.Controls.Cast<Control>().SelectMany(Texts));
        }

        static IEnumerable<string> Nodes(TreeNodeCollection nodes)
        {
            return nodes.Cast<TreeNode>().SelectMany(n => new[] { n.Text, n.ToolTipText }.Concat(Nodes(n.Nodes)));
        }
    }
}
