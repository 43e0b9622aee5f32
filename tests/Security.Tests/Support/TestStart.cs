using System;
using System.IO;
using Security.Tests.ObreTor;
using Xunit;
using Xunit.Abstractions;
using Xunit.Sdk;

[assembly: TestFramework("Security.Tests.Support.TestStart", "Security.Tests")]

namespace Security.Tests.Support
{
    /// <summary>
    /// Runs before any test: Mono reads MONO_REGISTRY_PATH on the process's first registry access, so TestRegistry's
    /// folder is set here, whatever test touches the registry first. Mono's file dialogs start in the folder they last
    /// showed (~/.mono/mwf_config), by default the desktop, and refuse a file while that folder is missing.
    /// </summary>
    public class TestStart : XunitTestFramework
    {
        public TestStart(IMessageSink messageSink) : base(messageSink)
        {
            _ = TestRegistry.Dir;
            Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory));
        }
    }
}
