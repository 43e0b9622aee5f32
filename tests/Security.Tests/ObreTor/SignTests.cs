/*
 * Drives ObreTor's signing wizard, SignForm, through Program.Main for Sign, AddSign and CoSign,
 * and once directly for its silent mode. Wizard turns a list of per-form steps into Gui.Run steps:
 * the first waits for a visible SignForm and remembers it, each later step receives that form, and
 * the message-box answers follow in order. Page and ChooseAlice build the common steps; they wait
 * for the wizard's tab index before pressing a button through Press. Results are checked with a
 * crypto object set up against the fixture's service.
 */
using System.IO;
using System.Windows.Forms;
using EOSCrypto;
using global::ObreTor;
using Security.Tests.Support;
using Xunit;
using static Security.Tests.ObreTor.ObreTorSettings;

namespace Security.Tests.ObreTor
{
    /// <summary>SignForm (sign, add a signature, co-sign) started through Program.Main against the stand-in service.</summary>
    [Collection("CryptoService")]
    public class SignTests
    {
        readonly ServiceFixture service;
        /// <summary>
        /// xunit builds a new instance for each test, so each test gets its own crypto object.
        /// </summary>
        readonly Crypto2Class crypto = new Crypto2Class();
        public SignTests(ServiceFixture service)
        {
            this.service = service;
            crypto.Init2("SERVER=\"" + service.HttpUrl + "\";");
        }

        // Settings whose default sign profile "Алиса" (index 0) signs detached with Alice into <Dir>/out.
        ObreTorSettings WithDefaultProfile()
        {
            // With no profile yet the last index is 0, so 3 and 4 mean no default encrypt or
            // decrypt profile, while 0 names the profile written next.
            var settings = new ObreTorSettings(service, "default_sign_profile=\"0\" default_encrypt_profile=\"3\" default_decrypt_profile=\"4\"");
            var profile = new ProfileConfiguration(settings.ProfileFolder) { iProfileType = 0, strProfileName = "Алиса" };
            profile.signatureParams.strUserCert = service.Alice.CertId;
            profile.signatureParams.strSignatureFolder = Win(Directory.CreateDirectory(Path.Combine(settings.Dir, "out")).FullName);
            Assert.True(profile.WriteProfile());
            return settings;
        }

        // Runs the wizard from Main: the given steps on the open SignForm, then answers the closing messages.
        static void Wizard(string[] args, System.Func<SignForm, bool>[] steps, params System.Func<bool>[] answers)
        {
            SignForm form = null;
            // The first step also stores the found form in the local that later steps read, so
            // those steps run only after it is set.
            var all = new System.Collections.Generic.List<System.Func<bool>> { () => (form = Gui.Find<SignForm>()) != null && form.Visible };
            foreach (var step in steps)
                all.Add(() => step(form));
            all.AddRange(answers);
            // Main runs with the arguments while Gui.Run works through the steps in order.
            Gui.Run(() => Main(args), all.ToArray());
        }

        static System.Func<SignForm, bool> Page(int page, string button)
        {
            // The step stays false, and is retried, until the wizard is on the given tab; then the
            // press is queued.
            return form => Field<TabControl>(form, "SignatureMaster").SelectedIndex == page && Press(form, button);
        }

        // Sign with a new profile: Alice chosen on the first page, then through to Finish.
        System.Func<SignForm, bool>[] ChooseAlice(params System.Func<SignForm, bool>[] onLastPage)
        {
            // Page 0: choose Alice's certificate and press button4; page 1: press button7; then
            // any extra steps; page 2: press button9.
            var steps = new System.Collections.Generic.List<System.Func<SignForm, bool>>
            {
                form => { Select(Field<TreeView>(form, "certificatesTree"), service.Alice.CertId); return Press(form, "button4"); },
                Page(1, "button7"),
            };
            steps.AddRange(onLastPage);
            steps.Add(Page(2, "button9"));
            return steps.ToArray();
        }

        // The wizard opens on the default profile at its last page; Finish writes a detached signature
        // into the profile's folder under its mask; ForceAttached ForceBase64 give an attached Base64 one.
        [Fact]
        public void Sign_WithDefaultProfile_DetachedThenForcedAttachedBase64()
        {
            var settings = WithDefaultProfile();
            // SaveToProfile makes the result go to the profile's own folder, <Dir>/out, instead of
            // beside the source.
            var config = new ApplicationConfiguration { ResultFolderMode = ApplicationConfiguration.ResultFolderModes.SaveToProfile };
            Assert.True(config.SaveCurrentConfiguration());
            // Expected result: the profile's out folder and the document's name plus ".sig".
            string doc = settings.Doc("doc.txt", "Счёт № 7"), sig = Path.Combine(settings.Dir, "out", "doc.txt.sig");
            Wizard(new[] { "MethodName:Sign", "FileName:" + Win(doc) },
                new System.Func<SignForm, bool>[] { form => Field<ComboBox>(form, "profileListComboBox").Text == "Алиса" && Page(2, "button9")(form) },
                () => Answer("успешно создана", DialogResult.OK));
            // A DER signature starts with the ASN.1 SEQUENCE tag, 0x30.
            Assert.Equal((byte)0x30, File.ReadAllBytes(sig)[0]);
            Assert.Equal("Detached", crypto.GetSignType(sig));
            Assert.Equal("DONE Valid", crypto.Verify(doc, sig));

            File.Delete(sig);
            // ForceAttached and ForceBase64 differ from the profile, so the wizard asks to change
            // it (Yes) and, after signing, whether to keep the changes (No).
            Wizard(new[] { "MethodName:Sign", "FileName:" + Win(doc), "ForceAttached", "ForceBase64" },
                new[] { Page(2, "button9") },
                () => Answer("изменить настройки данного профиля", DialogResult.Yes),
                () => Answer("успешно создана", DialogResult.OK),
                () => Answer("сохранить изменения в данном профиле", DialogResult.No));
            // Base64 output is text, so its first byte is not 0x30.
            Assert.NotEqual((byte)0x30, File.ReadAllBytes(sig)[0]);
            Assert.Equal("Attached", crypto.GetSignType(sig));
            // An attached signature carries the content, so it is verified on its own.
            Assert.Equal("DONE Valid", crypto.Verify(sig, "attached"));
        }

        // No default profile: choose a certificate, sign beside the source, save the choices as a new
        // default profile; the next start opens on it.
        [Fact]
        public void Sign_WithoutDefault_SavesChoicesAsNewDefaultProfile()
        {
            var settings = new ObreTorSettings(service);
            string doc = settings.Doc("doc.txt", "Счёт № 8");
            // After the success message come Yes to saving the choices, a name typed into the save
            // form, then Yes to making it the default.
            Wizard(new[] { "MethodName:Sign", "FileName:" + Win(doc) }, ChooseAlice(),
                () => Answer("успешно создана", DialogResult.OK),
                () => Answer("сохранить данные параметры", DialogResult.Yes),
                () =>
                {
                    var save = Gui.Find<ProfileSaveForm>();
                    if (save == null) return false;
                    Gui.Control<TextBox>(save, "textBox1").Text = "Моя подпись";
                    return Press(save, "button1");
                },
                () => Answer("по-умолчанию", DialogResult.Yes));
            // Detached: verified against the document it was made from.
            Assert.Equal("DONE Valid", crypto.Verify(doc, doc + ".sig"));
            // The new profile is the only one in the empty folder, so it gets index 0.
            Assert.Equal(0, new ApplicationConfiguration().DefaultSignProfile);

            // The second start opens on the saved profile with Alice's certificate filled in; the
            // existing doc.txt.sig is overwritten after answering Yes.
            Wizard(new[] { "MethodName:Sign", "FileName:" + Win(doc) },
                new System.Func<SignForm, bool>[]
                {
                    form => Field<ComboBox>(form, "profileListComboBox").Text == "Моя подпись" &&
                            Field<TextBox>(form, "selectedCertIdTextBox").Text == service.Alice.CertId && Press(form, "button9"),
                },
                () => Answer("уже существует", DialogResult.Yes),
                () => Answer("успешно создана", DialogResult.OK));
        }

        // AddSign on an attached signature adds the chosen signer to it in place.
        [Fact]
        public void AddSign_OnAttachedSignature_HoldsTwoSigners()
        {
            var settings = new ObreTorSettings(service);
            string sig = settings.Doc("doc.txt.sig", "Счёт № 9");
            // Bob's attached signature is made in place over the file's own text, so AddSign
            // starts from one signer.
            crypto.Sign2(sig, sig, service.Bob.CertId, 1, 2, "", "", 0, 0);
            Wizard(new[] { "MethodName:AddSign", "FileName:" + Win(sig) }, ChooseAlice(),
                () => Answer("успешно создана", DialogResult.OK),
                () => Answer("сохранить данные параметры", DialogResult.No));
            object info = null;
            crypto.GetSignInfo(sig, "attached", ref info);
            // Two signer entries: Bob's and the added one from Alice.
            Assert.Equal(2, System.Convert.ToInt32(((Scripting.IDictionary)info)["SignInfoCount"]));
            Assert.Equal("DONE Valid", crypto.Verify(sig, "attached"));
        }

        // CoSign verifies first, the second signer is picked in the results window and gets a countersignature.
        [Fact]
        public void CoSign_PickedSigner_GetsCountersignature()
        {
            var settings = new ObreTorSettings(service);
            string sig = settings.Doc("doc.txt.sig", "Счёт № 10");
            crypto.Sign2(sig, sig, service.Alice.CertId, 1, 2, "", "", 0, 0);
            // A second call on the "attached" form adds Bob to Alice's signature, giving two
            // signers to choose from.
            crypto.Sign2(sig, "attached", service.Bob.CertId, 1, 2, "", "", 1, 0);
            Wizard(new[] { "MethodName:CoSign", "FileName:" + Win(sig) }, ChooseAlice(),
                () => Answer("заверяющей подписи необходимо", DialogResult.OK),
                () =>
                {
                    var result = Gui.Find("SignatureVerificationResultForm");
                    var tree = result == null ? null : Gui.Control<TreeView>(result, "signatureParametersTree");
                    // Returns false until both signers are listed; node 1 is the second signer,
                    // which the asserts below tie to SignInfo2.
                    if (tree == null || tree.Nodes.Count < 2) return false;
                    tree.SelectedNode = tree.Nodes[1];
                    return Press(result, "closeButton");
                },
                () => Answer("успешно создана", DialogResult.OK),
                () => Answer("сохранить данные параметры", DialogResult.No));
            object info = null;
            crypto.GetSignInfo(sig, "attached", ref info);
            // Counts the countersignatures of one signer entry; an entry without a CoSigners
            // dictionary counts as 0.
            System.Func<string, int> coSigners = key =>
            {
                var list = (Scripting.IDictionary)((Scripting.IDictionary)((Scripting.IDictionary)info)[key])["CoSigners"];
                return list == null ? 0 : System.Convert.ToInt32(list["SignInfoCount"]);
            };
            Assert.Equal(0, coSigners("SignInfo1"));
            // Only the picked second signer gained a countersignature.
            Assert.Equal(1, coSigners("SignInfo2"));
        }

        // CoSign: the results window closed without a signature chosen: nothing is signed and nothing more is asked.
        [Fact]
        public void CoSign_ResultsClosedWithoutChoice_SignsNothing()
        {
            var settings = new ObreTorSettings(service);
            string sig = settings.Doc("doc.txt.sig", "Счёт № 13");
            crypto.Sign2(sig, sig, service.Alice.CertId, 1, 2, "", "", 0, 0);
            byte[] before = File.ReadAllBytes(sig);
            Wizard(new[] { "MethodName:CoSign", "FileName:" + Win(sig) }, ChooseAlice(),
                () => Answer("заверяющей подписи необходимо", DialogResult.OK),
                () => { var result = Gui.Find("SignatureVerificationResultForm"); return result != null && result.Visible && Gui.Close(result); });
            // The file is byte-for-byte equal to its earlier contents: closing the results window
            // without a choice leaves the signature untouched.
            Assert.Equal(before, File.ReadAllBytes(sig));
        }

        // Next with no certificate, and Finish with an empty result name: the form's message, and the
        // wizard stays on its page with nothing written.
        [Fact]
        public void NextWithoutCertificate_FinishWithoutName_MessageAndWizardStays()
        {
            var settings = new ObreTorSettings(service);
            string doc = settings.Doc("doc.txt", "Счёт № 11");
            // Next on page 0 with no certificate gives a message that is answered with OK. After
            // Alice is chosen and the tab is moved, Finish with an empty result name gives a
            // second message instead of signing.
            Wizard(new[] { "MethodName:Sign", "FileName:" + Win(doc) },
                new System.Func<SignForm, bool>[]
                {
                    form => Press(form, "button4"),
                    form => Answer("Не выбран сертификат пользователя", DialogResult.OK),
                    form =>
                    {
                        var master = Field<TabControl>(form, "SignatureMaster");
                        Assert.Equal(0, master.SelectedIndex);
                        Select(Field<TreeView>(form, "certificatesTree"), service.Alice.CertId);
                        master.SelectedIndex = 2;   // the user clicks the last page's tab: the skipped pages are checked
                        return true;
                    },
                    form => { Field<TextBox>(form, "sigFileName").Text = ""; return Page(2, "button9")(form); },
                    form => Answer("введите имя файла", DialogResult.OK),
                    form =>
                    {
                        // The form is still visible and still on page 2 after the message; closing
                        // it ends Main.
                        Assert.True(form.Visible);
                        Assert.Equal(2, Field<TabControl>(form, "SignatureMaster").SelectedIndex);
                        form.Close();
                        return true;
                    },
                });
            // Neither failed step wrote a signature.
            Assert.False(File.Exists(doc + ".sig"));
        }

        // FileName2 fixes the result name and folder (locked); silent mode signs at once without a window and
        // falls back to the wizard when the profile is not found.
        [Fact]
        public void ResultNameGiven_AndSilentMode()
        {
            var settings = WithDefaultProfile();
            string doc = settings.Doc("doc.txt", "Счёт № 12"), given = Path.Combine(settings.Dir, "given.p7s");
            // The step waits until only the name part of FileName2 is shown and both the name and
            // folder boxes are read-only.
            Wizard(new[] { "MethodName:Sign", "FileName:" + Win(doc), "FileName2:" + Win(given) },
                new System.Func<SignForm, bool>[]
                {
                    form => Field<TextBox>(form, "sigFileName").Text == "given.p7s" && Field<TextBox>(form, "sigFileFolder").ReadOnly &&
                            Field<TextBox>(form, "sigFileName").ReadOnly && Press(form, "button9"),
                },
                () => Answer("успешно создана", DialogResult.OK));
            Assert.Equal("DONE Valid", crypto.Verify(doc, given));

            // Built directly, without Main, so that InitializeMaster can be called with the
            // profile name.
            var silent = new SignForm(Win(doc), "", false, false);
            // Silent mode signs at once with the named profile and shows no window, so no steps
            // follow.
            Gui.Run(() => Assert.True(silent.InitializeMaster("Алиса", 0, true, true, false, 1)));
            // strResultFileName holds the path the silent run wrote; the signature there is
            // attached.
            Assert.Equal("DONE Valid", crypto.Verify(silent.strResultFileName, "attached"));

            var fallback = new SignForm(Win(doc), "", false, false);
            // An unknown profile name still returns true and leaves the wizard visible on page 0;
            // the test then closes it.
            Gui.Run(() => Assert.True(fallback.InitializeMaster("нет такого", 0, true, false, false, 1)),
                () => fallback.Visible && Field<TabControl>(fallback, "SignatureMaster").SelectedIndex == 0,
                () => { fallback.Close(); return true; });
        }
    }
}
