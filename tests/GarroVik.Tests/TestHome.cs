using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Xunit;
using Xunit.Abstractions;

[assembly: CollectionBehavior(DisableTestParallelization = true)]
[assembly: TestCollectionOrderer("GarroVik.Tests.StartFirst", "GarroVik.Tests")]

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
            if (Directory.Exists(Path)) // an earlier run with the same process id: the home starts empty
                Directory.Delete(Path, true);
            Directory.CreateDirectory(Path);
            Environment.SetEnvironmentVariable("HOME", Path);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", System.IO.Path.Combine(Path, ".local", "share"));
            Environment.SetEnvironmentVariable("XDG_CACHE_HOME", System.IO.Path.Combine(Path, ".cache"));
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", System.IO.Path.Combine(Path, ".config"));
            TestCloud.Start();
        }
    }

    /// <summary>
    /// The program's start (StartTests, the one NSApplication.Main of the process) runs first: the window tests use the
    /// AppDelegate it leaves.
    /// </summary>
    public class StartFirst : ITestCollectionOrderer
    {
        public IEnumerable<ITestCollection> OrderTestCollections(IEnumerable<ITestCollection> collections)
        {
            return collections.OrderBy(c => c.DisplayName.EndsWith("." + nameof(StartTests)) ? 0 : 1);
        }
    }
}
