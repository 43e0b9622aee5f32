/*
 * Drives the settings window through Program.Main. It checks the values ObreTorSettings wrote,
 * changes four of them, saves, reads the saved XML back, and then starts again with RunConfig to
 * see the saved values shown. The service file points to a path that does not exist, so the second
 * start first reports an error, which the steps answer before the window appears.
 */
using System.IO;
using System.Windows.Forms;
using System.Xml.Linq;
using global::ObreTor;
using Security.Tests;
using Xunit;

namespace Security.Tests.ObreTor
{
    public class SettingsTests
    {
        [Fact]
        public void SettingsAreShownSavedAndShownAgain()
        {
            using (var env = new ObreTorSettings())
            {
                string folder = Directory.CreateDirectory(Path.Combine(env.Dir, "other")).FullName;
                // Its folder is never created, so running the service file fails on the next
                // start.
                string service = Path.Combine(env.Dir, "missing", "CryptoService.exe");
                Gui.Run(() => ObreTorSettings.Main("MethodName:Settings"),
                    () =>
                    {
                        var form = Gui.Find<ContextMenuHandlerConfiguration>();
                        if (form == null) return false;
                        // These match the attributes ObreTorSettings writes: result_folder_mode 1,
                        // log_mode 0 and an empty service_file_path.
                        Assert.Equal(env.ProfileFolder, Gui.Control<TextBox>(form, "profileFolder").Text);
                        Assert.Equal(1, Gui.Control<ComboBox>(form, "resultFolderMode").SelectedIndex);
                        Assert.Equal(0, Gui.Control<ComboBox>(form, "logModeComboBox").SelectedIndex);
                        Assert.Equal("", Gui.Control<TextBox>(form, "serviceFilePathTextBox").Text);
                        Gui.Control<TextBox>(form, "profileFolder").Text = folder;
                        Gui.Control<ComboBox>(form, "resultFolderMode").SelectedIndex = 0;
                        Gui.Control<ComboBox>(form, "logModeComboBox").SelectedIndex = 2;
                        Gui.Control<TextBox>(form, "serviceFilePathTextBox").Text = service;
                        // Pressing button4 is what writes the file that is read back below.
                        Gui.Click(form, "button4");
                        return true;
                    });

                // The saved values are read straight from the attributes of the settings file's
                // root element.
                var saved = XDocument.Load(env.SettingsFile).Root;
                Assert.Equal(folder, (string)saved.Attribute("profile_folder"));
                Assert.Equal("0", (string)saved.Attribute("result_folder_mode"));
                Assert.Equal("2", (string)saved.Attribute("log_mode"));
                Assert.Equal(service, (string)saved.Attribute("service_file_path"));

                // A new start runs the service file first: a missing one is reported, then the window shows the saved values.
                Gui.Run(() => ObreTorSettings.Main("RunConfig"),
                    () => Gui.MessageText()?.StartsWith("Сообщение об ошибке:") == true,
                    () => { Gui.Answer(DialogResult.OK); return true; },
                    () =>
                    {
                        var form = Gui.Find<ContextMenuHandlerConfiguration>();
                        // Returns false until the window exists, so the error message is answered
                        // first.
                        if (form == null) return false;
                        Assert.Equal(folder, Gui.Control<TextBox>(form, "profileFolder").Text);
                        Assert.Equal(0, Gui.Control<ComboBox>(form, "resultFolderMode").SelectedIndex);
                        Assert.Equal(2, Gui.Control<ComboBox>(form, "logModeComboBox").SelectedIndex);
                        Assert.Equal(service, Gui.Control<TextBox>(form, "serviceFilePathTextBox").Text);
                        Gui.Click(form, "button5");
                        return true;
                    });
            }
        }
    }
}
