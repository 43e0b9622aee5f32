/*
 * Drives ObreTor's encryption wizard, EncryptionForm, through Main under Gui.Run: each step
 * reaches controls by their field names and returns false until its condition holds. The fixture
 * supplies the Alice, Bob and Carol certificates. The resulting container is checked with
 * OpenSSL's cms -decrypt, using each recipient's .pem and .key files, which share the base name of
 * its .cer. The tests cover recipients chosen by hand with Base64 output, recipients coming from
 * profiles (switched, refused and removed), and a result name given on the command line.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using global::ObreTor;
using Security.Tests.Support;
using Xunit;
using static Security.Tests.ObreTor.ObreTorSettings;

namespace Security.Tests.ObreTor
{
    /// <summary>
    /// The CryptoService collection shares one ServiceFixture, and xunit runs its tests one after
    /// another.
    /// </summary>
    [Collection("CryptoService")]
    public class EncryptTests
    {
        readonly ServiceFixture service;
        public EncryptTests(ServiceFixture service) { this.service = service; }

        // MethodName:Encrypt FileName:<doc> — own certificate, Base64, two recipients, result beside the source.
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
                    // The recipient tree is empty until its page has been filled, so the step
                    // waits.
                    if (tree.Nodes.Count == 0) return false;
                    // Each certificate is selected and then added with button8; Alice is a
                    // recipient of her own container too.
                    Select(tree, service.Alice.CertId); Gui.Click(form, "button8");
                    Select(tree, service.Bob.CertId); Gui.Click(form, "button8");
                    return Press(form, "button12");
                },
                () => Field<TextBox>(form, "encFileName").Text == "doc.txt.enc" && Press(form, "button17"),
                () => Answer("успешно создан", DialogResult.OK),
                () => Answer("сохранить данные параметры", DialogResult.No));

            string enc = doc + ".enc", der = enc + ".der";
            // The Base64 checkbox made the container text, so it is decoded to DER for -inform
            // DER.
            File.WriteAllBytes(der, Convert.FromBase64String(File.ReadAllText(enc)));
            // Each recipient's own CMS tool gets the document byte for byte.
            foreach (var cert in new[] { service.Alice, service.Bob })
            {
                // Each recipient gets its own output file, so both decryptions are compared with
                // the document.
                string files = Path.ChangeExtension(cert.CerPath, null), output = der + "." + Path.GetFileName(files);
                ServiceFixture.OpenSsl(settings.Dir, $"cms -decrypt -binary -inform DER -in \"{der}\" -recip \"{files}.pem\" -inkey \"{files}.key\" -out \"{output}\"");
                Assert.Equal(File.ReadAllBytes(doc), File.ReadAllBytes(output));
            }
        }

        // Profile "Двоим" (Alice, Bob) and "Кэрол" (Carol), the first the default: switching profiles gives each
        // profile's own recipients; a recipient added and refused (No) is dropped again; a recipient removed is
        // not encrypted to.
        [Fact]
        public void Encrypt_ProfileRecipients_SwitchRefuseRemove_EncryptsToTheListShown()
        {
            var settings = new ObreTorSettings(service);
            // Двоим is written first and Кэрол second; the settings below make the first profile
            // the encrypt default.
            settings.Profile(ProfileConfiguration.ProfileTypes.EncryptProfile, "Двоим", p => { p.encryptionParams.strUserCert = service.Alice.CertId; p.encryptionParams.strRecepientCertificatesList.AddRange(new[] { service.Alice.CertId, service.Bob.CertId }); });
            settings.Profile(ProfileConfiguration.ProfileTypes.EncryptProfile, "Кэрол", p => { p.encryptionParams.strUserCert = service.Alice.CertId; p.encryptionParams.strRecepientCertificatesList.Add(service.Carol.CertId); });
            settings.Settings("default_sign_profile=\"3\" default_encrypt_profile=\"0\" default_decrypt_profile=\"5\"");
            string doc = settings.Doc("plan.txt", "План работ");
            EncryptionForm form = null;
            ComboBox profile = null;
            // Reads the recipients the form holds at that moment.
            Func<string[]> list = () => form.strNewRecepientCertificatesList.ToArray();
            Func<int, bool> page = index => Field<TabControl>(form, "EncryptionMaster").SelectedIndex == index;
            Gui.Run(() => Main("MethodName:Encrypt", "FileName:" + Win(doc)),
                () => (form = Gui.Find<EncryptionForm>()) != null && form.Visible && (profile = Field<ComboBox>(form, "profileListComboBox")).Text == "Двоим" &&
                      form.BeginInvoke((Action)(() => profile.SelectedIndex = 2)) != null,
                () =>
                {
                    if (profile.Text != "Кэрол") return false;
                    Assert.Equal(new[] { service.Carol.CertId }, list());
                    return form.BeginInvoke((Action)(() => profile.SelectedIndex = 1)) != null;
                },
                () =>
                {
                    // Switching back must land on page 3 with Двоим's two recipients, not Кэрол's.
                    if (profile.Text != "Двоим" || !page(3)) return false;
                    Assert.Equal(new[] { service.Alice.CertId, service.Bob.CertId }, list());
                    Field<TabControl>(form, "EncryptionMaster").SelectedIndex = 2;
                    // Carol is added on page 2, so leaving the page raises the question answered
                    // No below.
                    Select(Field<TreeView>(form, "recepientCertificatesTree"), service.Carol.CertId);
                    Gui.Click(form, "button8");
                    return Press(form, "button12");
                },
                () => Answer("не совпадает", DialogResult.No),
                () =>
                {
                    if (!page(3)) return false;
                    // After the refusal the list is back to Alice and Bob.
                    Assert.Equal(new[] { service.Alice.CertId, service.Bob.CertId }, list());
                    Field<TabControl>(form, "EncryptionMaster").SelectedIndex = 2;
                    // Bob is removed from the selected recipients with button4, leaving Alice
                    // only.
                    Select(Field<TreeView>(form, "selectedRecepientsCertificatesTree"), service.Bob.CertId);
                    Gui.Click(form, "button4");
                    return Press(form, "button12");
                },
                () => page(3) && Press(form, "button17"),
                () => Answer("успешно создан", DialogResult.OK));

            string enc = doc + ".enc", files = Path.ChangeExtension(service.Alice.CerPath, null);
            ServiceFixture.OpenSsl(settings.Dir, $"cms -decrypt -binary -inform DER -in \"{enc}\" -recip \"{files}.pem\" -inkey \"{files}.key\" -out \"{doc}.out\"");
            Assert.Equal(File.ReadAllBytes(doc), File.ReadAllBytes(doc + ".out"));
            files = Path.ChangeExtension(service.Bob.CerPath, null);
            // Bob was removed, so OpenSSL cannot decrypt for him, and OpenSsl throws on that
            // failure.
            Assert.Throws<InvalidOperationException>(() => ServiceFixture.OpenSsl(settings.Dir, $"cms -decrypt -binary -inform DER -in \"{enc}\" -recip \"{files}.pem\" -inkey \"{files}.key\" -out \"{doc}.bob\""));
        }

        // FileName2 fixes the result name: choosing another profile (another extension) keeps it, and the container is written there.
        [Fact]
        public void Encrypt_ResultNameGiven_KeptWhenProfileChanges()
        {
            var settings = new ObreTorSettings(service);
            // This profile's mask would give a .p7e name, unlike the given .p7m.
            settings.Profile(ProfileConfiguration.ProfileTypes.EncryptProfile, "Бобу", p => { p.encryptionParams.strUserCert = service.Alice.CertId; p.encryptionParams.strRecepientCertificatesList.Add(service.Bob.CertId); p.encryptionParams.strEncryptedContainerFileMask = ".p7e"; });
            string doc = settings.Doc("act.txt", "Акт"), given = Path.Combine(settings.Dir, "given.p7m");
            EncryptionForm form = null;
            Gui.Run(() => Main("MethodName:Encrypt", "FileName:" + Win(doc), "FileName2:" + Win(given)),
                () => (form = Gui.Find<EncryptionForm>()) != null && form.Visible && form.BeginInvoke((Action)(() => Field<ComboBox>(form, "profileListComboBox").SelectedIndex = 1)) != null,
                () => Field<TabControl>(form, "EncryptionMaster").SelectedIndex == 3 && Field<TextBox>(form, "encFileName").Text == "given.p7m" && Press(form, "button17"),
                () => Answer("успешно создан", DialogResult.OK));
            // The container is written at the path given on the command line.
            Assert.True(File.Exists(given));
        }
    }
}
