using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;
using Xunit;
using static Security.Tests.ObreTor.ObreTorSettings;

namespace Security.Tests.ObreTor
{
    /// <summary>
    /// Mono's HKCR for this test run in a temp folder: MONO_REGISTRY_PATH, which Mono reads once per process,
    /// so it is set before the first registry access and shared by every test that registers ObreTor.
    /// </summary>
    public static class TestRegistry
    {
        static readonly Lazy<string> dir = new Lazy<string>(() =>
        {
            string path = Path.Combine(Path.GetTempPath(), "sectest-registry-" + Process.GetCurrentProcess().Id);
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", path);
            AppDomain.CurrentDomain.ProcessExit += (s, e) => { try { Directory.Delete(path, true); } catch (IOException) { } };
            return path;
        });

        /// <summary>ObreTor.exe /RegServer into the test registry.</summary>
        public static void Register()
        {
            _ = dir.Value;
            Main("RegServer");
        }

        /// <summary>The ObreTor.exe the tests load (CodeBase: xunit may shadow-copy).</summary>
        public static string Exe => new Uri(typeof(global::ObreTor.ApplicationConfiguration).Assembly.CodeBase).LocalPath;
    }

    public class RegTests
    {
        // Job 3: RegServer writes the entries GetStartPath reads back; UnregServer removes both classes' entries.
        [Fact]
        public void RegServer_GetStartPathGivesTheExecutable_UnregServerRemovesTheEntries()
        {
            TestRegistry.Register();
            Assert.NotNull(Registry.ClassesRoot.OpenSubKey("EOSExtension\\ObreTor.ContextMenuHandler"));
            Assert.Equal(TestRegistry.Exe, new global::ObreTor.ContextMenuHandler().GetStartPath());

            Main("/UnregServer");
            foreach (string key in new[] { "EOSExtension\\ObreTor.ContextMenuHandler", "ObreTor.ContextMenuHandler", "ObreTor.ProfileMetadata",
                                           "CLSID\\{42C079D1-AFEB-47a7-817D-F79BAF64FDB9}", "CLSID\\{C16D3D53-BA37-4e2d-9DA2-55A9DEC71749}" })
                Assert.True(Registry.ClassesRoot.OpenSubKey(key) == null, key + " is left");
        }
    }
}
