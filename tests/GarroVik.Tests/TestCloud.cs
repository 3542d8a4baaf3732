using System;
using System.IO;
using Cloud;
using SeldeVia;

namespace GarroVik.Tests
{
    /// <summary>
    /// One cloud stand-in (stubs/cloud) for the whole test process, on a free port, with its data folder in the test home.
    /// The program reaches it as a user's run does: its test-server marker makes its URLs http, and http_proxy points
    /// at the stand-in. Both are read once (AirUrl.Instance, .NET's default proxy), so they are set before any test runs.
    /// </summary>
    static class TestCloud
    {
        /// <summary>
        /// The account for tries, as the stand-in's accounts.json holds it.
        /// </summary>
        public const string TryMail = "try@garrovik.test";
        public const string TryPassword = "try-garrovik";

        public static CloudServer Server { get; private set; }

        /// <summary>
        /// Accounts, sessions, share codes, node casts, releases, reports and analytics counts; tests may also call its
        /// test-only MakePremium (every account is unpaid otherwise) and AddRelease.
        /// </summary>
        public static CloudState State => Server.State;

        /// <summary>
        /// Called by TestHome once the test home is in place.
        /// </summary>
        internal static void Start()
        {
            File.Create(Path.Combine(Folder.DocumentFolder, "debug.dll")).Close();
            var port = WebHelperTests.FreePort();
            Server = new CloudServer(new CloudState(Path.Combine(TestHome.Path, "cloud")), port);
            Server.Start();
            Environment.SetEnvironmentVariable("http_proxy", "http://127.0.0.1:" + port);
            Environment.SetEnvironmentVariable("no_proxy", "127.0.0.1,localhost");
        }
    }
}
