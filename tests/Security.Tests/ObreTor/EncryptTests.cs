using System.IO;
using System.Text;
using System.Windows.Forms;
using global::ObreTor;
using Security.Tests.Support;
using Xunit;
using static Security.Tests.ObreTor.ObreTorSettings;

namespace Security.Tests.ObreTor
{
    [Collection("CryptoService")]
    public class EncryptTests
    {
        readonly ServiceFixture service;
        public EncryptTests(ServiceFixture service) { this.service = service; }

        // Job 1: MethodName:Encrypt FileName:<doc> — own certificate, Base64, two recipients, result beside the source.
        [Fact]
        public void Encrypt_ToTwoChosenRecipients_EachCanDecrypt()
        {
            var settings = new ObreTorSettings(service);
            string doc = settings.Doc("doc.txt", "Договор поставки № 5");
            EncryptionForm form = null;
            Gui.Run(() => Main("MethodName:Encrypt", "FileName:" + Win(doc)),
                () => (form = Gui.Find<EncryptionForm>()) != null && form.Visible,
                () => { Select(Field<TreeView>(form, "userCertificatesTree"), service.Alice.CertId); return Press(form, "button7"); },
                () => { Field<CheckBox>(form, "base64CheckBox").Checked = true; return Press(form, "button15"); },
                () =>
                {
                    var tree = Field<TreeView>(form, "recepientCertificatesTree");
                    if (tree.Nodes.Count == 0) return false;
                    Select(tree, service.Alice.CertId); Gui.Click(form, "button8");
                    Select(tree, service.Bob.CertId); Gui.Click(form, "button8");
                    return Press(form, "button12");
                },
                () => Field<TextBox>(form, "encFileName").Text == "doc.txt.enc" && Press(form, "button17"),
                () => Answer("успешно создан", DialogResult.OK),
                () => Answer("сохранить данные параметры", DialogResult.No));

            string enc = doc + ".enc";
            Assert.NotEqual((byte)0x30, File.ReadAllBytes(enc)[0]);   // Base64
            var crypto = settings.Crypto();
            foreach (var cert in new[] { service.Alice, service.Bob })
            {
                string copy = enc + "." + cert.Subject.GetHashCode();
                File.Copy(enc, copy);
                crypto.Decrypt2(copy, cert.CertId);
                Assert.Equal("Договор поставки № 5", File.ReadAllText(copy, Encoding.UTF8));
            }
        }
    }
}
