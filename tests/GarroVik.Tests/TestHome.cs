using System;
using System.IO;
using System.Runtime.CompilerServices;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GarroVik.Tests
{
    /// <summary>
    /// The program keeps its settings, databases and logs under the user's home; the tests give it a home of their own.
    /// </summary>
    static class TestHome
    {
        public static readonly string Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "garrovik-tests-" + Environment.ProcessId);

        [ModuleInitializer]
        internal static void Init()
        {
            Directory.CreateDirectory(Path);
            Environment.SetEnvironmentVariable("HOME", Path);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", System.IO.Path.Combine(Path, ".local", "share"));
            Environment.SetEnvironmentVariable("XDG_CACHE_HOME", System.IO.Path.Combine(Path, ".cache"));
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", System.IO.Path.Combine(Path, ".config"));
            TestCloud.Start();
        }
    }
}
