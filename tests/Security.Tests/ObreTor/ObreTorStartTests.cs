/*
 * Checks ObreTor's start-up paths: Main without arguments ends at once and writes no settings, an
 * unknown method id produces a message box, and the loading window's thread can be stopped and
 * started again.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using global::ObreTor;
using Security.Tests;
using Xunit;

namespace Security.Tests.ObreTor
{
    public class ObreTorStartTests
    {
        [Fact]
        public void NoArgumentsEndAtOnceAndUnknownMethodIdIsReported()
        {
            using (var env = new ObreTorSettings())
            {
                // Removing the settings file shows that a bare start does not recreate it.
                File.Delete(env.SettingsFile);
                ObreTorSettings.Main();
                Assert.False(File.Exists(env.SettingsFile));
                Assert.Empty(Application.OpenForms.Cast<Form>().Where(f => f.Visible));

                string message = null;
                Gui.Run(() => ObreTorSettings.Main("MethodId:999"),
                    () => (message = Gui.MessageText()) != null,
                    () => { Gui.Answer(DialogResult.OK); return true; });
                Assert.Equal("Указанный идентификатор метода 999 не соответствует какой-либо операции.", message);
            }
        }

        [Fact]
        public void LoadingWindowHidesAndShowsAgain()
        {
            LoadFormHandler.StartThread();
            Func<bool> shown = () => Gui.Find<LoadingForm>()?.Visible == true;
            // A plain form keeps a message loop running while the steps stop and restart the
            // loading thread twice; the last step closes that form so Application.Run returns.
            Gui.Run(() => Application.Run(new Form()),
                shown,
                () => { LoadFormHandler.StopThread(); return true; },
                () => !shown() && !LoadFormHandler.loadingFormThread.IsAlive,
                () => { LoadFormHandler.StartThread(); return true; },
                shown,
                () => { LoadFormHandler.StopThread(); return true; },
                () => !shown() && !LoadFormHandler.loadingFormThread.IsAlive,
                () => { Application.OpenForms.Cast<Form>().Last(f => !(f is LoadingForm)).Close(); return true; });
        }
    }
}
