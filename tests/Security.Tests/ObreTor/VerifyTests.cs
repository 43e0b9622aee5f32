/*
 * Checks ObreTor's signature verification through its entry point and, in one test, through its
 * verification class created by reflection. Each test signs a UTF-8 document with the fixture's
 * signers and runs Main with arguments. It then reads the result window's parameter tree,
 * flattened into lines by All and Text. Shown runs one verification and returns that text, while
 * other tests script steps for the extraction dialog, the comment window and message boxes. xUnit
 * builds the class anew for each test, so each gets its own ObreTorSettings and crypto object over
 * the shared service fixture.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using EOSCrypto;
using Security.Tests.Support;
using Xunit;
using static Security.Tests.ObreTor.ObreTorSettings;

namespace Security.Tests.ObreTor
{
    /// <summary>
    /// Verification in ObreTor (VerifyClass.Verify, SignatureVerificationResultForm) started through Program.Main,
    /// with ObreTorSettings' settings (remote mode at the stand-in service).
    /// </summary>
    [Collection("CryptoService")]
    public class VerifyTests
    {
        readonly ServiceFixture service;
        readonly ObreTorSettings settings;
        readonly Crypto2Class crypto;
        readonly string dir;
        /// <summary>
        /// The document text is signed and later compared byte for byte, so it is kept as UTF-8
        /// bytes and turned back into text only when a file is written.
        /// </summary>
        readonly byte[] content = Encoding.UTF8.GetBytes("Акт сверки № 5");

        public VerifyTests(ServiceFixture service)
        {
            this.service = service;
            settings = new ObreTorSettings(service);
            crypto = settings.Crypto();
            dir = settings.Dir;
        }

        string DataFile(string name)
        {
            // Writes the document text under the given name and returns the path the tests sign
            // and verify.
            return settings.Doc(name, Encoding.UTF8.GetString(content));
        }

        static Form Result()
        {
            return Gui.Find("SignatureVerificationResultForm");
        }

        static TreeView Tree(Form form)
        {
            return Gui.Control<TreeView>(form, "signatureParametersTree");
        }

        static IEnumerable<TreeNode> All(TreeNodeCollection nodes)
        {
            // Flattens the tree depth first, each node followed by all its descendants, so text in
            // nested nodes is searched too.
            return nodes.Cast<TreeNode>().SelectMany(n => new[] { n }.Concat(All(n.Nodes)));
        }

        static string Text(Form form)
        {
            // One line per node in tree order, so an assertion on the text can match the first
            // signer line with StartsWith.
            return string.Join("\n", All(Tree(form).Nodes).Select(n => n.Text));
        }

        // Runs Main and returns the results window's tree text, closing the window.
        string Shown(params string[] args)
        {
            string text = null;
            Gui.Run(() => Main(args), () =>
            {
                var form = Result();
                if (form == null) return false;
                // The text is read before the window closes, because closing ends the verification
                // that Main started.
                text = Text(form);
                form.Close();
                return true;
            });
            return text;
        }

        [Fact]
        public void VerifyDetached_ShowsTheSignerValid_AndInvalidWithItsReasonAfterTheDataChanged()
        {
            string data = DataFile("a.txt"), sig = data + ".sig";
            crypto.Sign2(data, sig, service.Alice.CertId, 0, 2, "", "a.txt", 0, 0);

            // Arguments are passed as name:value strings, with the signature first and the signed
            // data second.
            string text = Shown("MethodName:Verify", "FileName:" + sig, "FileName2:" + data);
            Assert.StartsWith("Подпись 1: Alice", text);
            Assert.Contains("Результат проверки подписи: Подпись верна", text);

            // Appending one character changes the data under the detached signature. The verdict
            // line must then go on past the colon with a reason of at least one character.
            File.AppendAllText(data, "!");
            text = Shown("MethodName:Verify", "FileName:" + sig, "FileName2:" + data);
            Assert.Matches("Результат проверки подписи: Подпись неверна: .+", text);
        }

        [Fact]
        public void OpenAttachedSig_ShowsTheSigner_AndExtractionWritesTheContentUnderItsUri()
        {
            string sig = DataFile("b.txt") + ".sig", extracted = Path.Combine(dir, "extracted.txt");
            // The name given when signing is the one the save dialog offers below, which is how
            // extraction writes the content under its URI.
            crypto.Sign2(Path.Combine(dir, "b.txt"), sig, service.Bob.CertId, 1, 2, "", "b.txt", 0, 0);
            string message = null;
            Gui.Run(() => Main(Win(sig)),
                () =>
                {
                    var form = Result();
                    if (form == null) return false;
                    Assert.StartsWith("Подпись 1: Bob", Text(form));
                    return Press(form, "extractFileButton");
                },
                Gui.FileDialog("Введите имя, под которым следует сохранить извлеченный файл:", "b.txt", extracted),
                () => (message = Gui.MessageText()) != null && Answer("", DialogResult.OK),
                () => Gui.Close(Result()));
            // The success message is kept before the box is answered, and the extracted file must
            // equal the signed bytes exactly.
            Assert.Equal("Файл успешно извлечен из присоединенной подписи", message);
            Assert.Equal(content, File.ReadAllBytes(extracted));
        }

        static IEnumerable<Control> All(Control.ControlCollection controls)
        {
            // Same depth-first flattening as for tree nodes, used to find the text box wherever
            // the comment window nests it.
            return controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c.Controls)));
        }

        [Fact]
        public void TwoSignersAndAComment_GiveTwoSignerNodes_AndTheCommentOpensInItsWindow()
        {
            string sig = DataFile("c.txt") + ".sig";
            crypto.Sign2(Path.Combine(dir, "c.txt"), sig, service.Alice.CertId, 1, 2, "Согласовано", "c.txt", 0, 0);
            // The second call adds Bob's signature to the signature file that already holds
            // Alice's, so one file carries two signers.
            crypto.Sign2(sig, "attached", service.Bob.CertId, 1, 2, "", "", 1, 0);
            string comment = null;
            Gui.Run(() => Main(sig),
                () =>
                {
                    var form = Result();
                    if (form == null) return false;
                    var tree = Tree(form);
                    // Signer order is the signature's (its SET OF signers is DER-sorted), not the order of signing.
                    Assert.Equal(new[] { "Alice", "Bob" }, tree.Nodes.Cast<TreeNode>().Select(n => n.Text.Substring("Подпись n: ".Length)).OrderBy(n => n));
                    var node = All(tree.Nodes).Single(n => n.Text.StartsWith("Просмотреть комментарий к подписи"));
                    var doubleClick = typeof(TreeView).GetMethod("OnNodeMouseDoubleClick", BindingFlags.NonPublic | BindingFlags.Instance);
                    // The protected handler is called through reflection with a two-click event,
                    // as a real double click would raise it. It is posted, so the comment window
                    // it opens does not block this step.
                    form.BeginInvoke((Action)(() => doubleClick.Invoke(tree, new object[] { new TreeNodeMouseClickEventArgs(node, MouseButtons.Left, 2, 0, 0) })));
                    return true;
                },
                () =>
                {
                    var view = Gui.Find<CARMACommonPack.CommentViewForm>();
                    if (view == null) return false;
                    // Single throws unless the comment window holds exactly one text box, and that
                    // box's text must be the comment given when signing.
                    comment = All(view.Controls).OfType<TextBox>().Single().Text;
                    view.Close();
                    return true;
                },
                () => Gui.Close(Result()));
            Assert.Equal("Согласовано", comment);
        }

        [Fact]
        public void SignerCertificateInNoStore_GivesTheMissingCertificateMessage()
        {
            // Dave's key is put in a store just for signing (no certificate in the signature), then removed.
            string data = DataFile("d.txt"), sig = data + ".sig";
            // A GUID-named store keeps this key apart from the other stores. Deleting the store
            // after signing leaves no store holding Dave's certificate, and the signature carries
            // none either.
            string store = Directory.CreateDirectory(Path.Combine(service.StoreRoot, "sscu", "Dave" + Guid.NewGuid().ToString("N"))).FullName;
            File.Copy(Path.Combine(service.WorkDir, "certs", "dave-nopass.pfx"), Path.Combine(store, "dave.pfx"));
            crypto.Sign2(data, sig, service.Dave.CertId, 0, 0, "", "", 0, 0);
            Directory.Delete(store, true);

            string message = null;
            Gui.Run(() => Main("MethodName:Verify", "FileName:" + sig, "FileName2:" + data),
                () => (message = Gui.MessageText()) != null && Answer("", DialogResult.OK));
            Assert.StartsWith("Не удалось проверить подпись, так как сертификат подписанта отсутствует в выбранных хранилищах сертификатов!", message);
            // The message names the missing certificate by its id.
            Assert.Contains(service.Dave.CertId, message);
        }

        // A detached signature opened alone is checked against the file beside it named without ".sig"; in the co-sign
        // selection mode "Готово" with nothing chosen warns and keeps the window, and the signer whose detail line is
        // chosen is the index returned.
        [Fact]
        public void DetachedOpenedAlone_UsesTheDataFileBesideIt_AndSelectionReturnsTheSignerIndex()
        {
            string data = DataFile("e.txt"), sig = data + ".sig";
            crypto.Sign2(data, sig, service.Alice.CertId, 0, 2, "", "", 0, 0);
            crypto.Sign2(data, sig, service.Bob.CertId, 0, 2, "", "", 1, 0);
            // Only the signature path is passed, so the verdict shows that the data file beside it
            // was found.
            Assert.Contains("Подпись верна", Shown(sig));

            // The verification class is not public, so it is created and called through reflection
            // with nonPublic set.
            object verify = Activator.CreateInstance(typeof(global::ObreTor.ApplicationConfiguration).Assembly.GetType("ObreTor.VerifyClass"), true);
            verify.GetType().GetMethod("SetResultDialogTitleAndBehavior").Invoke(verify, new object[] { "Выберите подпись", true });
            string init = new global::ObreTor.ApplicationConfiguration().CryptoInitString;
            var args = new object[] { init, init, data, sig, new List<string> { Store }, true, false };
            Gui.Run(() => verify.GetType().GetMethod("Verify").Invoke(verify, args), () =>
            {
                var form = Result();
                // The window must also be visible, because in selection mode it is found again
                // after the warning and has to be back on screen.
                if (form == null || !form.Visible) return false;
                // Pressing Close with no node selected brings up the "no signature chosen"
                // warning, and the window stays open.
                Tree(form).SelectedNode = null;
                return Press(form, "closeButton");
            },
            () => Answer("Не выбрана подпись", DialogResult.OK),
            () =>
            {
                var form = Result();
                if (form == null || !form.Visible) return false;
                var tree = Tree(form);
                // The detail line under the second signer node is chosen, so the index returned is
                // 1.
                tree.SelectedNode = tree.Nodes[1].Nodes[0];
                Gui.Click(form, "closeButton");
                return true;
            });
            // The index comes back boxed through Invoke and is compared as the number 1.
            Assert.Equal(1, verify.GetType().GetMethod("GetSelectedSignatureIndex").Invoke(verify, null));
        }
    }
}
