using System;
using System.IO;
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

            string enc = doc + ".enc", der = enc + ".der";
            File.WriteAllBytes(der, Convert.FromBase64String(File.ReadAllText(enc)));
            // Each recipient's own CMS tool gets the document byte for byte.
            foreach (var cert in new[] { service.Alice, service.Bob })
            {
                string files = Path.ChangeExtension(cert.CerPath, null), output = der + "." + Path.GetFileName(files);
                ServiceFixture.OpenSsl(settings.Dir, $"cms -decrypt -binary -inform DER -in \"{der}\" -recip \"{files}.pem\" -inkey \"{files}.key\" -out \"{output}\"");
                Assert.Equal(File.ReadAllBytes(doc), File.ReadAllBytes(output));
            }
        }
    }
}
