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
            using (var env = new ObreTorEnv())
            {
                File.Delete(env.SettingsFile);
                ObreTorEnv.Main();
                Assert.False(File.Exists(env.SettingsFile));
                Assert.Empty(Application.OpenForms.Cast<Form>().Where(f => f.Visible));

                string message = null;
                Gui.Run(() => ObreTorEnv.Main("MethodId:999"),
                    () => (message = Gui.MessageText()) != null,
                    () => { Gui.Answer(DialogResult.OK); return true; });
                Assert.Equal("Указанный идентификатор метода 999 не соответствует какой-либо операции.", message);
            }
        }

        [Fact]
        public void LoadingWindowHidesAndShowsAgain()
        {
            LoadFormHandler.StartThread();
            Gui.Run(() => Application.Run(new Form()),
                () => Gui.Find<LoadingForm>() != null && Gui.Find<LoadingForm>().Visible,
                () => { LoadFormHandler.StopThread(); return true; },
                () => !Gui.Find<LoadingForm>().Visible,
                () => { LoadFormHandler.StartThread(); return true; },
                () => Gui.Find<LoadingForm>().Visible,
                () => { LoadFormHandler.StopThread(); return true; },
                () => !Gui.Find<LoadingForm>().Visible,
                () => { Application.OpenForms.Cast<Form>().Last(f => !(f is LoadingForm)).Close(); return true; });
        }
    }
}
