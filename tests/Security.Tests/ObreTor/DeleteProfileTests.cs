/*
 * Tests deleting and saving ObreTor profiles, each in its own disposable ObreTorSettings
 * environment with a profile folder and a settings file. Profiles are written with
 * ProfileConfiguration, and deletions happen either through ProfileDeleteForm, driven by Gui.Run
 * steps, or through ProfileConfiguration.DeleteProfile. Each test then checks what is on disk: the
 * profile.xml index, the profile files, and the default_* attributes in the settings file. A third
 * test removes the profile folder so that a save through ProfileSaveForm fails, and checks the
 * messages shown and the window's state.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using global::ObreTor;
using Security.Tests;
using Xunit;

namespace Security.Tests.ObreTor
{
    public class DeleteProfileTests
    {
        [Fact]
        public void CheckedProfilesAreDeletedAndTheirDefaultReset()
        {
            // A (0) and B (1) sign, C (2) encrypt; A is the default sign profile, the others have none (last index 2: 5, 6).
            using (var env = new ObreTorSettings(defaultProfiles: "default_sign_profile=\"0\" default_encrypt_profile=\"5\" default_decrypt_profile=\"6\""))
            {
                // Each tuple pairs a name with a profile type, 0 for signing and 1 for encryption;
                // each WriteProfile must succeed.
                foreach (var p in new[] { ("A", 0), ("B", 0), ("C", 1) })
                {
                    var profile = new ProfileConfiguration(env.ProfileFolder) { strProfileName = p.Item1, iProfileType = p.Item2 };
                    Assert.True(profile.WriteProfile());
                }
                Gui.Run(() => ObreTorSettings.Main("MethodName:DeleteProfile"),
                    () =>
                    {
                        // Returning false keeps this step waiting until the delete form is shown.
                        var form = Gui.Find<ProfileDeleteForm>();
                        if (form == null) return false;
                        var tree = Gui.Control<TreeView>(form, "profilesTreeView");
                        // Profiles sit two levels under the tree's root, as root, then group
                        // nodes, then profile nodes, so both levels are flattened.
                        var nodes = tree.Nodes[0].Nodes.Cast<TreeNode>().SelectMany(n => n.Nodes.Cast<TreeNode>()).ToList();
                        // The names are sorted, so no tree order is assumed.
                        Assert.Equal(new[] { "A", "B", "C" }, nodes.Select(n => n.Text).OrderBy(t => t));
                        nodes.Where(n => n.Text != "B").ToList().ForEach(n => n.Checked = true);
                        // The click is queued with BeginInvoke, so this step returns before the
                        // modal confirmation box that the click raises is shown.
                        form.BeginInvoke((MethodInvoker)(() => Gui.Click(form, "button1")));
                        return true;
                    },
                    () => Gui.MessageText() == "Вы действительно хотите удалить выбранные профили?",
                    () => { Gui.Answer(DialogResult.Yes); return true; },
                    () =>
                    {
                        var form = Gui.Find<ProfileDeleteForm>();
                        var left = Gui.Control<TreeView>(form, "profilesTreeView").Nodes[0].Nodes.Cast<TreeNode>().SelectMany(n => n.Nodes.Cast<TreeNode>());
                        // The step waits until the tree has been rebuilt with a single profile
                        // left.
                        if (left.Count() != 1) return false;
                        Assert.Equal("B", left.Single().Text);
                        Gui.Click(form, "button2");
                        return true;
                    });

                var index = XDocument.Load(Path.Combine(env.ProfileFolder, "profile.xml")).Root.Elements("profile");
                Assert.Equal(new[] { "B" }, index.Select(e => (string)e.Attribute("name")));
                // Only B's file 1.xml stays beside the index, so A's and C's files go with their
                // entries.
                Assert.Equal(new[] { "1.xml", "profile.xml" }, Directory.GetFiles(env.ProfileFolder).Select(Path.GetFileName).OrderBy(f => f));
                var settings = XDocument.Load(env.SettingsFile).Root;
                // ProfileDeleteForm resets to the last index before the deletion (2) + 1 + 1.
                Assert.Equal("4", (string)settings.Attribute("default_sign_profile"));
                // The encrypt default named no profile and reads 5 afterwards as well.
                Assert.Equal("5", (string)settings.Attribute("default_encrypt_profile"));
            }
        }

        // Low numbers freed by deletion are taken one after another: each new profile gets a file of its own.
        [Fact]
        public void ProfilesWrittenAfterDeletionsKeepTheirOwnFiles()
        {
            using (var env = new ObreTorSettings())
            {
                foreach (var name in new[] { "A", "B", "C", "D", "E", "F" })
                {
                    // The deletions come after D is written and before E, so E and F are the
                    // writes that land on freed numbers.
                    if (name == "E")
                        foreach (var gone in new[] { "A", "B" })
                            Assert.True(new ProfileConfiguration(env.ProfileFolder).DeleteProfile(gone, 0));
                    // Each certificate string carries its profile's name, so reading another
                    // profile's file would fail the check below.
                    env.Profile(ProfileConfiguration.ProfileTypes.SignProfile, name, p => p.signatureParams.strUserCert = "cert " + name);
                }
                foreach (var name in new[] { "C", "D", "E", "F" })
                {
                    var profile = new ProfileConfiguration(env.ProfileFolder);
                    // Type 0 is the sign type, the same type these profiles were written and
                    // deleted with.
                    Assert.True(profile.ReadProfile(name, 0));
                    Assert.Equal("cert " + name, profile.signatureParams.strUserCert);
                }
                var index = XDocument.Load(Path.Combine(env.ProfileFolder, "profile.xml")).Root.Elements("profile");
                // The four profiles left hold the numbers 1 to 4, in this order in profile.xml,
                // with none repeated.
                Assert.Equal(new[] { "1", "2", "3", "4" }, index.Select(e => (string)e.Attribute("index")));
            }
        }

        // The profile cannot be written (its folder is gone): the save window stays open and offers no default.
        [Fact]
        public void FailedSaveKeepsTheSaveWindowOpen()
        {
            using (var env = new ObreTorSettings())
            {
                var profile = new ProfileConfiguration(env.ProfileFolder) { iProfileType = 0 };
                // With its folder gone, the profile cannot be written.
                Directory.Delete(env.ProfileFolder);
                ProfileSaveForm form = null;
                // form is set inside the launched action, so the steps wait until it is non-null
                // and visible.
                Gui.Run(() => { using (form = new ProfileSaveForm()) { form.AttachProfileParameters(profile); form.ShowDialog(); } },
                    () =>
                    {
                        if (form == null || !form.Visible) return false;
                        Gui.Control<TextBox>(form, "textBox1").Text = "A";
                        return ObreTorSettings.Press(form, "button1");
                    },
                    () => ObreTorSettings.Answer("Не удалось записать профиль", DialogResult.OK),
                    () => ObreTorSettings.Answer("Не удалось сохранить профиль!", DialogResult.OK),
                    () =>
                    {
                        string text = Gui.MessageText();
                        Assert.DoesNotContain("по-умолчанию", text ?? "");
                        // The run ends only when no message box is open and the form is still
                        // visible; the step then closes the form itself.
                        return text == null && form.Visible && Gui.Close(form);
                    });
                // The sign default must still read 2 afterwards, since the failed save set no new
                // default.
                Assert.Equal("2", (string)XDocument.Load(env.SettingsFile).Root.Attribute("default_sign_profile"));
            }
        }
    }
}
