/*
 * Runs the HostExample program in-process against an ObreTor registered in the test registry, with
 * two profiles already written, and checks both its console output and the signature it leaves.
 * Console output goes into a StringWriter for the run. The GUI steps finish the sign wizard that
 * SignWithDefaultProfile opens, and a separate crypto object then verifies the result.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using global::ObreTor;
using Security.Tests.Support;
using Xunit;
using static Security.Tests.ObreTor.ObreTorSettings;

namespace Security.Tests.ObreTor
{
    /// <summary>
    /// Tests in the "CryptoService" collection run one at a time rather than in parallel with each
    /// other.
    /// </summary>
    [Collection("CryptoService")]
    public class HostTests
    {
        readonly ServiceFixture service;
        public HostTests(ServiceFixture service) { this.service = service; }

        // The host example (ObreTor/example) finds the handler through its registration, prints the menu
        // with ids offset by the profiles and, in remote mode, counts that take in every entry, the parameters of Sign,
        // Verify and SignEmail (a document in, as Sign), and signs through SignWithDefaultProfile.
        [Fact]
        public void HostExample_PrintsOffsetMenuAndParameters_AndSignsWithDefaultProfile()
        {
            TestRegistry.Run("/RegServer");
            // With two profiles written the last index is 1, so by the "last index + 1 + 1/2/3"
            // rule 4 and 5 mean no default encrypt or decrypt profile, while 1 is the default sign
            // profile.
            var settings = new ObreTorSettings(service, "default_sign_profile=\"1\" default_encrypt_profile=\"4\" default_decrypt_profile=\"5\"");
            foreach (string name in new[] { "Проверка", "Алиса" })
            {
                var profile = new ProfileConfiguration(settings.ProfileFolder) { iProfileType = name == "Алиса" ? 0 : 3, strProfileName = name };
                profile.signatureParams.strUserCert = service.Alice.CertId;
                Assert.True(profile.WriteProfile());
            }
            int first = 2;   // profiles 0 and 1: built-in ids start at 2
            string doc = settings.Doc("doc.txt", "Накладная № 4"), sig = doc + ".p7s";

            var output = new StringWriter();
            TextWriter console = Console.Out;
            Console.SetOut(output);
            try
            {
                var host = Assembly.Load("HostExample").GetType("HostExample.Program").GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static);
                // The menu ids to describe come first (first, first + 3 and first + 10, which are
                // 2, 5 and 12 here), then the method to run with the document, the signature path
                // and a final flag.
                string[] args = { first.ToString(), (first + 3).ToString(), (first + 10).ToString(), "SignWithDefaultProfile", Win(doc), Win(sig), "false" };
                Gui.Run(() => host.Invoke(null, new object[] { args }),
                    () => Gui.Find<SignForm>() is SignForm form && form.Visible && Field<TabControl>(form, "SignatureMaster").SelectedIndex == 2 && Press(form, "button9"),
                    () => Answer("успешно создана", DialogResult.OK));
            }
            finally
            {
                // Restored in finally, so a failed step does not leave later tests writing into
                // this StringWriter.
                Console.SetOut(console);
            }
            // Dropping carriage returns lets the expected texts below use "\n" alone.
            string text = output.ToString().Replace("\r", "");
            Assert.Contains("Menu:\n  NumberOfItems = 5\n", text);
            Assert.Contains("  КАРМА:\n    NumberOfItems = 5\n", text);
            Assert.Contains("  Проверить подпись = " + (first + 3) + "\n", text);
            // With first = 2, the submenu's items carry ids 15 and 10.
            Assert.Contains("    Изменить тип подписи = " + (first + 13) + "\n    Flag6 = MF_SEPARATOR\n    Настройки приложения = " + (first + 8) + "\n", text);
            Assert.Contains("Parameters of " + first + ":\n  Parameter1:\n    FileType = Document\n    InOut = In\n  Parameter2:\n    FileType = Sign\n    InOut = Out\n    Optional = \n", text);
            Assert.Contains("Parameters of " + (first + 3) + ":\n  Parameter1:\n    FileType = Sign\n    InOut = In\n  Parameter2:\n    FileType = Document\n    InOut = In\n    Optional = \n", text);
            Assert.Contains("Parameters of " + (first + 10) + ":\n  Parameter1:\n    FileType = Document\n    InOut = In\n  Parameter2:\n    FileType = Sign\n    InOut = Out\n    Optional = \n", text);

            // The signature is checked against the original document, so the host wrote it as a
            // separate file.
            Assert.Equal("DONE Valid", settings.Crypto().Verify(doc, sig));
        }
    }
}
