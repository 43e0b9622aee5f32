/*
 * GUI tests of ObreTor's decryption, run against the crypto service fixture. Each test has
 * settings build encrypted containers for the fixture's identities (Alice, Bob, Carol) and
 * launches ObreTor through Main. Gui.Run then takes a launch action and a chain of steps; the
 * steps return false while their window or message is not up yet. Afterwards the test checks which
 * files exist and what they contain. UseShellStub points the opening of decrypted files at a
 * logging stub, so a test can see which path was handed on.
 */
using System;
using System.Drawing;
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
    /// xUnit runs the tests of one collection one after another, never in parallel, so GUI runs
    /// against the shared service do not overlap.
    /// </summary>
    [Collection("CryptoService")]
    public class DecryptTests
    {
        readonly ServiceFixture service;
        readonly ObreTorSettings settings;

        public DecryptTests(ServiceFixture service)
        {
            this.service = service;
            // xUnit creates a new class instance for each test, so every test gets its own
            // ObreTorSettings built on the shared service.
            settings = new ObreTorSettings(service);
        }

        // MethodName:Decrypt FileName:<doc>.enc — the recipients listed, the one with a key here usable, the other
        // coloured and refused; decrypted to the name typed on the file page.
        [Fact]
        public void Decrypt_ListsRecipients_MarksTheOneWithKey_DecryptsToChosenName()
        {
            // Carol and Alice are both recipients, but the test expects only Alice to have a key
            // here.
            string enc = settings.Container("report.txt.enc", "Отчёт за квартал", service.Carol, service.Alice);
            DecryptionForm form = null;
            Gui.Run(() => Main("MethodName:Decrypt", "FileName:" + Win(enc)),
                () => (form = Gui.Find<DecryptionForm>()) != null && form.Visible,
                () =>
                {
                    var tree = Field<TreeView>(form, "certificatesTree");
                    // Nodes are keyed by their text, the certificate id. ToDictionary would throw
                    // if two nodes had the same text.
                    var nodes = tree.Nodes.Cast<TreeNode>().ToDictionary(n => n.Text);
                    Assert.Equal(2, nodes.Count);
                    // Carol's node, whose key is absent, is expected in DarkRed.
                    Assert.Equal(Color.DarkRed, nodes[service.Carol.CertId].BackColor);
                    // Alice's node is expected to have a child node named HasPrivateKey.
                    Assert.NotNull(nodes[service.Alice.CertId].Nodes["HasPrivateKey"]);
                    Select(tree, service.Carol.CertId);
                    // Selecting the refused node leaves the chosen certificate box empty.
                    Assert.Equal("", Field<TextBox>(form, "selectedCertIdTextBox").Text);
                    Select(tree, service.Alice.CertId);
                    // After Alice is selected, button4 leads to the file page that the next step
                    // waits for.
                    return Press(form, "button4");
                },
                () =>
                {
                    var name = Field<TextBox>(form, "decFileName");
                    // The step waits until the file page (tab index 1) shows the default name,
                    // which is the container name without ".enc".
                    if (Field<TabControl>(form, "DecryptionMaster").SelectedIndex != 1 || name.Text != "report.txt") return false;
                    name.Text = "chosen.txt";
                    return Press(form, "button17");
                },
                () => Answer("успешно расшифрован", DialogResult.OK),
                () => Answer("сохранить данные параметры расшифровывания", DialogResult.No));
            // The result lands in the settings folder under the typed name, not the default one.
            Assert.Equal("Отчёт за квартал", File.ReadAllText(Path.Combine(settings.Dir, "chosen.txt")));
        }

        // ObreTor.exe <doc>.dcl — two recipients with keys here: one is chosen; the file is decrypted beside the
        // container, handed to xdg-open (stubs/Shell) and deleted when the user says so.
        [Fact]
        public void Dcl_ChosenRecipient_DecryptedBeside_Opened_DeletedOnYes()
        {
            string dcl = settings.Container("act.pdf.dcl", "Акт сверки", service.Alice, service.Bob);
            // The log path returned here is where the shell stub records what it opened.
            string result = Path.Combine(settings.Dir, "act.pdf"), log = UseShellStub();
            Gui.Run(() => Main(dcl),
                () =>
                {
                    var choose = Gui.Find<ChooseRecipientForm>();
                    if (choose == null || !choose.Visible) return false;
                    // Both recipients have keys here, so the choice form appears and Bob is picked
                    // explicitly.
                    Field<ListBox>(choose, "recipientsListBox").SelectedItem = service.Bob.CertId;
                    return Press(choose, "okButton");
                },
                () =>
                {
                    // The step waits for the delete prompt that names the full result path. The
                    // file must exist at that moment, before Yes is pressed.
                    if (Gui.MessageText()?.Contains("Удалить расшифрованный файл " + result) != true) return false;
                    Assert.Equal("Акт сверки", File.ReadAllText(result));
                    return Answer("Удалить", DialogResult.Yes);
                });
            // The log holds exactly the path handed to xdg-open, which is the decrypted file
            // beside the container.
            Assert.Equal(result, File.ReadAllText(log).Trim());
            // Answering Yes to the delete prompt removed the decrypted file.
            Assert.False(File.Exists(result));
        }

        // A container for a recipient without a key here: the wizard (ObreTor.exe <doc>.enc) refuses its node, a .dcl
        // gives the missing-key message and leaves nothing; a .dcl in a hidden folder is decrypted to the temp folder and
        // kept on No.
        [Fact]
        public void NoKey_And_HiddenFolder()
        {
            // Carol is the only recipient, so no key for this container is available here.
            string enc = settings.Container("carol.txt.enc", "x", service.Carol);
            DecryptionForm form = null;
            Gui.Run(() => Main(Win(enc)),
                () => (form = Gui.Find<DecryptionForm>()) != null && form.Visible,
                () => { Select(Field<TreeView>(form, "certificatesTree"), service.Carol.CertId); return Press(form, "button4"); },
                () => Answer("Не выбран сертификат пользователя", DialogResult.OK),
                () => Gui.Close(form));

            string dcl = settings.Container("carol.txt.dcl", "x", service.Carol);
            // For the .dcl form only the missing-key message appears, and it names the container
            // path.
            Gui.Run(() => Main(dcl), () => Answer("Отсутствует ключ для расшифрования файла " + dcl, DialogResult.OK));
            // Nothing is written under the result name.
            Assert.False(File.Exists(Path.Combine(settings.Dir, "carol.txt")));

            Directory.CreateDirectory(Path.Combine(settings.Dir, ".hidden"));
            // The random Guid part keeps the temp-folder result name unique across runs.
            string hidden = settings.Container(Path.Combine(".hidden", "note" + Guid.NewGuid().ToString("N") + ".txt.dcl"), "y", service.Alice);
            // The expected result is the temp folder plus the container's name without ".dcl".
            string inTemp = Path.Combine(Path.GetTempPath(), Path.GetFileNameWithoutExtension(hidden));
            UseShellStub();
            // The answer is No, so the decrypted file must still be in the temp folder afterwards.
            Gui.Run(() => Main(hidden), () => Answer("Удалить расшифрованный файл " + inTemp, DialogResult.No));
            Assert.Equal("y", File.ReadAllText(inTemp));
            // The test deletes that temp file itself, because ObreTor was told to keep it.
            File.Delete(inTemp);
        }

        // A .dcl whose result name is taken by a file of the user's: cancelling the recipient choice leaves that file.
        [Fact]
        public void Dcl_RecipientChoiceCancelled_KeepsTheFileOfThatName()
        {
            string dcl = settings.Container("memo.txt.dcl", "x", service.Alice, service.Bob);
            // A file of the user's already occupies the result name "memo.txt".
            string mine = settings.Doc("memo.txt", "мой файл");
            Gui.Run(() => Main(dcl),
                () => { var choose = Gui.Find<ChooseRecipientForm>(); return choose != null && choose.Visible && Press(choose, "cancelButton"); },
                () => Answer("Операция отменена", DialogResult.OK));
            // Cancelling the recipient choice must leave that file's contents untouched.
            Assert.Equal("мой файл", File.ReadAllText(mine));
        }

        // The file page: No to a name without the container's extension decrypts nothing; Yes to saving over the
        // container's own name gives a message and keeps the container.
        [Fact]
        public void FilePage_NoToExtension_And_ContainersOwnName()
        {
            // The name "data.bin" has neither ".enc" nor ".dcl", so the first message is about the
            // extension and is answered Yes to continue.
            string bin = settings.Container("data.bin", "x", service.Alice);
            DecryptionForm form = null;
            Gui.Run(() => Main("MethodName:Decrypt", "FileName:" + Win(bin)),
                () => Answer("не соответствует расширению", DialogResult.Yes),
                () => (form = Gui.Find<DecryptionForm>()) != null && form.Visible,
                () => { Select(Field<TreeView>(form, "certificatesTree"), service.Alice.CertId); return Press(form, "button4"); },
                () => { Field<TextBox>(form, "decFileName").Text = "data.txt"; return Press(form, "button17"); },
                () => Answer("не найдено в имени", DialogResult.No));
            // No to the second name message means "data.txt" is never written.
            Assert.False(File.Exists(Path.Combine(settings.Dir, "data.txt")));

            string enc = settings.Container("own.txt.enc", "y", service.Alice);
            // The container's bytes are saved so the test can later prove it was not overwritten.
            byte[] container = File.ReadAllBytes(enc);
            Gui.Run(() => Main("MethodName:Decrypt", "FileName:" + Win(enc)),
                () => (form = Gui.Find<DecryptionForm>()) != null && form.Visible,
                () => { Select(Field<TreeView>(form, "certificatesTree"), service.Alice.CertId); return Press(form, "button4"); },
                () => { Field<TextBox>(form, "decFileName").Text = "own.txt.enc"; return Press(form, "button17"); },
                () => Answer("все равно сохранен", DialogResult.Yes),
                () => Answer("совпадает с именем зашифрованного контейнера", DialogResult.OK),
                () => Gui.Close(form));
            // The container is byte-for-byte the same after trying to save over its own name.
            Assert.Equal(container, File.ReadAllBytes(enc));
        }

        // DecryptAndVerify (silent) on a container with no key here opens the wizard; once the user closes it, the
        // job ends.
        [Fact]
        public void DecryptAndVerify_NoKeyHere_WizardClosed_EndsThere()
        {
            // The decrypt profile uses Alice's certificate, while the container below is for Carol
            // only.
            int alice = settings.Profile(ProfileConfiguration.ProfileTypes.DecryptProfile, "Алиса", p => p.decryptionParams.strUserCert = service.Alice.CertId);
            // The settings make Alice's profile the default decrypt profile, next to the fixed
            // sign and encrypt profile numbers.
            settings.Settings($"default_sign_profile=\"2\" default_encrypt_profile=\"3\" default_decrypt_profile=\"{alice}\"");
            string enc = settings.Container("carol.txt.enc", "x", service.Carol);
            DecryptionForm form = null;
            Gui.Run(() => Main("MethodName:DecryptAndVerify", "FileName:" + Win(enc)),
                () => (form = Gui.Find<DecryptionForm>()) != null && form.Visible && Gui.Close(form));
        }

        // stubs/Shell first on PATH, reporting to a fresh log.
        string UseShellStub()
        {
            // The search starts from the test binaries' folder and climbs parent folders until it
            // finds stubs/Shell/xdg-open.
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "stubs", "Shell", "xdg-open")))
                dir = dir.Parent;
            string shell = Path.Combine(dir.FullName, "stubs", "Shell"), log = Path.Combine(settings.Dir, "opened.log");
            // The stub folder goes at the front of PATH, with ":" as the Unix separator, only if
            // it is not there already, so repeated calls do not stack it.
            if (!Environment.GetEnvironmentVariable("PATH").StartsWith(shell))
                Environment.SetEnvironmentVariable("PATH", shell + ":" + Environment.GetEnvironmentVariable("PATH"));
            // XDG_OPEN_LOG sets the log file in the settings folder, and the stub records opened
            // paths there.
            Environment.SetEnvironmentVariable("XDG_OPEN_LOG", log);
            return log;
        }
    }
}
