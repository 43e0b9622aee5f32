/*
 * Drives ObreTor's store configuration window through scripted GUI steps and checks what it lists
 * and what it saves. RunStores starts the settings program, opens the store window from the
 * settings window, runs the given steps, and saves once the store window has closed. Each step
 * returns false while the window it needs is not found yet, and true once it has acted. Steps
 * share the forms and trees they find through captured locals, so later steps rely on earlier ones
 * having set them. Clicks that open a further window or message box go through Later, so the step
 * returns before that window appears and the next step can handle it.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using global::ObreTor;
using Security.Tests;
using Security.Tests.Support;
using Xunit;

namespace Security.Tests.ObreTor
{
    /// <summary>
    /// One ServiceFixture is shared by both tests here, so certificates and stores made by one test
    /// stay in place for the other.
    /// </summary>
    public class StoreConfigurationTests : IClassFixture<ServiceFixture>
    {
        private readonly ServiceFixture service;

        public StoreConfigurationTests(ServiceFixture service)
        {
            this.service = service;
        }

        /// <summary>
        /// Only top-level nodes are searched, and those are the store addresses. It returns null
        /// when no store has that address, which lets a step wait for a store to disappear.
        /// </summary>
        private static TreeNode Store(TreeView tree, string address)
        {
            return tree.Nodes.Cast<TreeNode>().FirstOrDefault(n => n.Text == address);
        }

        private static void Later(Control form, string button)
        {
            // The click is posted to the form's message loop instead of being run now. The step
            // can then return, and the window or message box the click opens is left to the next
            // step.
            form.BeginInvoke((MethodInvoker)(() => Gui.Click(form, button)));
        }

        // ObreTor's settings window opens the store window; the steps run there, and once it is closed the
        // settings are kept with "Готово".
        private static void RunStores(params Func<bool>[] steps)
        {
            // The first step waits for the settings window and asks it to open the store window.
            // The caller's steps follow, and a last step saves the settings.
            Gui.Run(() => ObreTorSettings.Main("MethodName:Settings"), new Func<bool>[]
                {
                    () =>
                    {
                        var settings = Gui.Find<ContextMenuHandlerConfiguration>();
                        if (settings == null) return false;
                        Later(settings, "storeSelection");
                        return true;
                    }
                }.Concat(steps).Concat(new Func<bool>[]
                {
                    () =>
                    {
                        // Saving waits until the store window is gone, so the store window's own
                        // closing has already taken effect on the settings.
                        if (Gui.Find<StoreConfigurationForm>() != null) return false;
                        Gui.Click(Gui.Find<ContextMenuHandlerConfiguration>(), "button5");
                        return true;
                    }
                }).ToArray());
        }

        [Fact]
        public void StoresAreAddedMarkedRemovedResetAndSaved()
        {
            // A store with a self-signed certificate that is not in sscu/Root: listed as invalid.
            string untrusted = Directory.CreateDirectory(Path.Combine(service.StoreRoot, "sscu", "Untrusted")).FullName;
            // Makes a self-signed DER certificate in the new Untrusted store, with its key sent to
            // /dev/null so the store holds no private key. WaitForExit makes sure the file exists
            // before the store window lists the stores.
            Process.Start(new ProcessStartInfo("openssl", "req -x509 -newkey rsa:2048 -nodes -keyout /dev/null -subj /CN=Untrusted -days 2 -outform DER -out \"" +
                Path.Combine(untrusted, "untrusted.cer") + "\"") { UseShellExecute = false, RedirectStandardError = true }).WaitForExit();

           
            // The settings point ObreTor at the fixture's HTTP service, and the settings file they
            // write is read back after the steps.
            using (var env = new ObreTorSettings(server: service.HttpUrl))
            {
                StoreConfigurationForm stores = null;
                TreeView user = null;
                RunStores(
                    () =>
                    {
                        // The assignment keeps the store window and its user tree for the later
                        // steps, which have no other way to reach them.
                        if ((stores = Gui.Find<StoreConfigurationForm>()) == null) return false;
                        user = Gui.Control<TreeView>(stores, "userStoresAndCerts");
                        var my = Store(user, "sscu:My");
                        // Both sides are sorted, so only the set of certificates in sscu:My is
                        // compared: exactly Alice's, Bob's and Carol's.
                        Assert.Equal(new[] { service.Alice.CertId, service.Bob.CertId, service.Carol.CertId }.OrderBy(c => c),
                                     my.Nodes.Cast<TreeNode>().Select(n => n.Text).OrderBy(c => c));
                        Later(stores, "addUserStoreButton");
                        return true;
                    },
                    () =>
                    {
                        var add = Gui.Find<AddStoreToCollectionForm>();
                        if (add == null) return false;
                        var tree = Gui.Control<TreeView>(add, "storeTreeView");
                        // The add window lists the sscu location's stores in this order, with My
                        // preselected and its three certificates below it.
                        Assert.Equal(new[] { "My", "Root", "Untrusted" }, tree.Nodes.Cast<TreeNode>().Select(n => n.Text).ToArray());
                        Assert.Equal("My", tree.SelectedNode.Text);
                        Assert.Equal(3, tree.Nodes[0].Nodes.Count);
                        // Selecting the third store fills the address box with location and name
                        // joined by a colon, which is what Add uses.
                        tree.SelectedNode = tree.Nodes[2];
                        Assert.Equal("sscu:Untrusted", Gui.Control<TextBox>(add, "fullStoreAddresTextBox").Text);
                        Gui.Click(add, "addButton");
                        return true;
                    },
                    () =>
                    {
                        // This waits until the add window has closed, so the new store is already
                        // in the user tree.
                        if (Gui.Find<AddStoreToCollectionForm>() != null) return false;
                        // Valid certificates are left plain, invalid ones red with the reason in the tool tip;
                        // those with a private key are bold and carry the "HasPrivateKey" node.
                        var cert = Store(user, "sscu:Untrusted").Nodes.Cast<TreeNode>().Single();
                        // The certificate's Tag records the verdict. Here it is an invalid one,
                        // with the chain status in the tooltip, because its self-signed root is
                        // not in sscu/Root.
                        Assert.StartsWith("INVALID , ", (string)cert.Tag);
                        Assert.Equal(Color.DarkRed, cert.BackColor);
                        Assert.Contains("UntrustedRoot", cert.ToolTipText);
                        foreach (TreeNode n in Store(user, "sscu:My").Nodes)
                        {
                            // Alice's and Bob's certificates have private keys here and Carol's
                            // does not, so key is false only for Carol.
                            bool key = n.Text != service.Carol.CertId;
                            Assert.Equal("VALID", n.Tag);
                            Assert.NotEqual(Color.DarkRed, n.BackColor);
                            Assert.Equal(key, n.Nodes["HasPrivateKey"] != null);
                            Assert.Equal(key, n.NodeFont != null && n.NodeFont.Bold);
                        }
                        // A certificate node is selected, not the store node, and the remove that
                        // follows still takes away the whole sscu:My store.
                        user.SelectedNode = Store(user, "sscu:My").Nodes[0];
                        Later(stores, "removeUserStoreButton");
                        return true;
                    },
                    () => Gui.MessageText() == "Вы действительно хотите удалить данное хранилище сертификатов из списка хранилищ?",
                    () => { Gui.Answer(DialogResult.Yes); return true; },
                    () =>
                    {
                        // Once sscu:My is gone, only the store added earlier is left. The reset is
                        // clicked directly because it opens no dialog, and it brings back the
                        // single default sscu:My.
                        if (Store(user, "sscu:My") != null) return false;
                        Assert.Equal(new[] { "sscu:Untrusted" }, user.Nodes.Cast<TreeNode>().Select(n => n.Text));
                        Gui.Click(stores, "reset1");
                        Assert.Equal(new[] { "sscu:My" }, user.Nodes.Cast<TreeNode>().Select(n => n.Text));
                        Later(stores, "addUserStoreButton");
                        return true;
                    },
                    () =>
                    {
                        var add = Gui.Find<AddStoreToCollectionForm>();
                        if (add == null) return false;
                        var tree = Gui.Control<TreeView>(add, "storeTreeView");
                        // The second store in the list is Root, and adding it gives the user list
                        // its second entry.
                        tree.SelectedNode = tree.Nodes[1];
                        Gui.Click(add, "addButton");
                        return true;
                    },
                    () =>
                    {
                        if (Gui.Find<AddStoreToCollectionForm>() != null) return false;
                        Later(stores, "addUserStoreButton");
                        return true;
                    },
                    () =>
                    {
                        // A pick, then a search at another location: Add without a pick in the new list adds nothing.
                        var add = Gui.Find<AddStoreToCollectionForm>();
                        if (add == null) return false;
                        var tree = Gui.Control<TreeView>(add, "storeTreeView");
                        // The pick of the third store is made in the old list. Changing the
                        // location and searching rebuilds the list, so Add then finds no
                        // selection.
                        tree.SelectedNode = tree.Nodes[2];
                        Gui.Control<ComboBox>(add, "storeLocationComboBox").SelectedIndex = 2;
                        Gui.Click(add, "storeSearchButton");
                        Gui.Click(add, "addButton");
                        return true;
                    },
                    () =>
                    {
                        if (Gui.Find<AddStoreToCollectionForm>() != null) return false;
                        // The user list still holds only My and Root, which shows the last Add did
                        // nothing. After the next click, the final step in RunStores waits for the
                        // store window to close.
                        Assert.Equal(new[] { "sscu:My", "sscu:Root" }, user.Nodes.Cast<TreeNode>().Select(n => n.Text));
                        Gui.Click(stores, "nextButton1");
                        return true;
                    });

                var saved = XDocument.Load(env.SettingsFile).Root;
                // The user store list is saved as one attribute per store, in list order.
                Assert.Equal(new[] { "sscu:My", "sscu:Root" }, saved.Element("user_cert_store_address").Attributes().Select(a => a.Value));
                // The verify list keeps its single default entry, because every edit above went to
                // the user list.
                Assert.Equal(new[] { "sscu:My" }, saved.Element("verify_cert_store_address").Attributes().Select(a => a.Value));
            }
        }

        // Wizard (a store list is empty): back a page, remove its stores, forward again: the page is checked anew.
        [Fact]
        public void WizardChecksAPageGoneBackToWhenItIsLeftForward()
        {
            using (var env = new ObreTorSettings(server: service.HttpUrl))
            {
                // The verify list is emptied in the file before the window opens. If the exact
                // element text is not found, Replace leaves the file unchanged.
                File.WriteAllText(env.SettingsFile, File.ReadAllText(env.SettingsFile).Replace("<verify_cert_store_address store0=\"sscu:My\"/>", "<verify_cert_store_address/>"));
                StoreConfigurationForm stores = null;
                TabControl tabs = null;
                RunStores(
                    () =>
                    {
                        if ((stores = Gui.Find<StoreConfigurationForm>()) == null) return false;
                        tabs = Gui.Control<TabControl>(stores, "storeConfigurationTabControl");
                        // The wizard goes forward two pages and then cancels back from the third.
                        // Tab index 1 shows that cancel returns one page.
                        Gui.Click(stores, "nextButton1");
                        Gui.Click(stores, "nextButton2");
                        Gui.Click(stores, "cancelButton3");
                        Assert.Equal(1, tabs.SelectedIndex);
                        var verify = Gui.Control<TreeView>(stores, "verifyStoresAndCerts");
                        verify.SelectedNode = verify.Nodes[0];
                        // The removal prompt is answered in the next step, and the step after that
                        // waits for the verify tree to be empty.
                        Later(stores, "removeVerifyStoreButton");
                        return true;
                    },
                    () => ObreTorSettings.Answer("удалить данное хранилище", DialogResult.Yes),
                    () =>
                    {
                        if (Gui.Control<TreeView>(stores, "verifyStoresAndCerts").Nodes.Count != 0) return false;
                        // Leaving the now empty page forward must be checked again. The expected
                        // warning is answered with OK, and the tab index shows the wizard stayed
                        // on page 1.
                        Later(stores, "nextButton2");
                        return true;
                    },
                    () => ObreTorSettings.Answer("Не выбрано ни одно хранилище", DialogResult.OK),
                    () =>
                    {
                        Assert.Equal(1, tabs.SelectedIndex);
                        // The store window is closed directly, and the result of that close
                        // becomes the step's result. RunStores then saves.
                        return Gui.Close(stores);
                    });
            }
        }
    }
}
