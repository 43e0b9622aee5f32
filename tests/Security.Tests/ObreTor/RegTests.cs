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

        public static string Dir => dir.Value;

        /// <summary>
        /// Runs ObreTor.exe with the arguments as its own process (as an installer does: in the test host
        /// Application.StartupPath, where RegisterObject looks for ObreTor.exe, is the test host's folder).
        /// </summary>
        public static void Run(params string[] args)
        {
            _ = dir.Value;
            var start = new ProcessStartInfo("mono", "\"" + Exe + "\" " + string.Join(" ", args)) { UseShellExecute = false };
            using (var process = Process.Start(start))
                if (!process.WaitForExit(60000)) { process.Kill(); Assert.True(false, "ObreTor.exe " + string.Join(" ", args) + " did not end"); }
        }

        /// <summary>The ObreTor.exe the tests load (CodeBase: xunit may shadow-copy).</summary>
        public static string Exe => new Uri(typeof(global::ObreTor.ApplicationConfiguration).Assembly.CodeBase).LocalPath;
    }

    public class RegTests
    {
        // RegServer writes the entries GetStartPath reads back; UnregServer removes both classes' entries.
        [Fact]
        public void RegServer_GetStartPathGivesTheExecutable_UnregServerRemovesTheEntries()
        {
            TestRegistry.Run("/RegServer");
            Assert.NotNull(Registry.ClassesRoot.OpenSubKey("EOSExtension\\ObreTor.ContextMenuHandler"));
            Assert.Equal(TestRegistry.Exe, new global::ObreTor.ContextMenuHandler().GetStartPath());

            // Mono keeps the keys this process has read: what UnregServer left is looked up in its folders.
            TestRegistry.Run("-UnregServer");
            foreach (string key in new[] { "eosextension/obretor.contextmenuhandler", "obretor.contextmenuhandler", "obretor.profilemetadata",
                                           "clsid/{42c079d1-afeb-47a7-817d-f79baf64fdb9}", "clsid/{c16d3d53-ba37-4e2d-9da2-55a9dec71749}" })
                Assert.False(Directory.Exists(Path.Combine(TestRegistry.Dir, "ClassesRoot", key)), key + " is left");
        }
    }
}
