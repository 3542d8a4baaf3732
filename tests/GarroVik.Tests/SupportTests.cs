using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using AppKit;
using Cloud;
using Foundation;
using Newtonsoft.Json.Linq;
using SeldeVia;
using Xunit;

namespace GarroVik.Tests
{
	/// <summary>
	/// The menu jobs that need the cloud: check for updates, feedback and the developer's log upload, clicked in the
	/// application menu the start (StartTests) leaves and answered by the cloud stand-in (TestCloud). Each test runs on a
	/// thread that is the program's main thread while it lasts and turns the main loop, where the program's uploads and
	/// windows post their work.
	/// </summary>
	public class SupportTests
	{
		static NSApplication App => NSApplication.SharedApplication;

		static void AsTheProgram (Action body) => AccountTests.AsTheProgram (body);

		static bool Turn (Func<bool> reached, double seconds = 20) => AccountTests.Turn (reached, seconds);

		// The item of the application menu, clicked.
		static void Choose (string identifier)
		{
			var item = App.MainMenu.ItemAt (0).Submenu.Items.Single (i => i.Identifier == identifier);
			Assert.True (App.SendAction (item.Action, item.Target, item));
		}

		static T Outlet<T> (object owner, string name) where T : class
			=> owner.GetType ().GetProperty (name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic).GetValue (owner) as T;

		// The files the workspace stand-in is asked to open (it tells them on standard error) while the clicks run
		// and the main loop turns until done.
		static string [] Opened (Action clicks, Func<bool> done)
		{
			var before = Console.Error;
			var told = new StringWriter ();
			Console.SetError (TextWriter.Synchronized (told));
			try {
				clicks ();
				Assert.True (Turn (done));
			} finally {
				Console.SetError (before);
			}
			return told.ToString ().Split ('\n').Where (l => l.StartsWith ("NSWorkspace: open file ")).Select (l => l.Substring (23).Trim ()).ToArray ();
		}

		// The update check the program runs from the menu (fromMenu) or at launch, to its end; the update window it left.
		static UpdateSoftController Check (bool fromMenu)
		{
			var done = false;
			AirHelper.CheckSoftUpdate (fromMenu, null, fromMenu, !fromMenu, () => done = true);
			Assert.True (Turn (() => done), "no answer to the update check");
			return AppDelegate.Shares.UpdateSoftController;
		}

		static Release AddRelease (int above, byte [] file)
		{
			TestCloud.State.AddRelease ("9.9." + above, Common.GetVersionNumber () + above, file);
			return TestCloud.State.Releases.Last ();
		}

		[Fact]
		public void CheckForUpdatesSaysUpToDateOrOffersTheNewerReleaseWhichUpdateDownloadsAndOpens ()
		{
			AsTheProgram (() => {
				var file = RandomNumberGenerator.GetBytes (3000);
				try {
					Choose ("update");
					AlertController latest = null;
					Assert.True (Turn (() => (latest = App.Windows.Where (w => w.IsVisible).Select (w => w.WindowController).OfType<AlertController> ().FirstOrDefault ()) != null));
					Assert.Equal ("Main_LatestVersion".LocalString (), latest.MessageText);
					latest.Window.Close ();

					var release = AddRelease (10, file);
					Choose ("update");
					UpdateSoftController update = null;
					Assert.True (Turn (() => (update = AppDelegate.Shares.UpdateSoftController)?.Window.IsVisible == true));
					Assert.Contains ("9.9.10", Outlet<NSTextField> (update, "lblMessage").StringValue);
					Assert.False (Outlet<NSButton> (update, "btnIgnore").Hidden);

					var opened = Opened (() => Outlet<NSButton> (update, "btnUpdate").PerformClick (null), () => !update.Window.IsVisible);
					var downloaded = Assert.Single (opened);
					Assert.Equal (Path.Combine (Folder.UpdateFolder, release.File), downloaded);
					Assert.Equal (file, File.ReadAllBytes (downloaded));
				} finally {
					TestCloud.State.Releases.Clear ();
					AppDelegate.Shares.UpdateSoftController = null;
				}
			});
		}

		[Fact]
		public void AnIgnoredVersionIsSkippedByTheLaunchCheckUnlessTheUpdateIsForced ()
		{
			AsTheProgram (() => {
				try {
					var release = AddRelease (20, new byte [] { 1, 2, 3 });
					var update = Check (false);
					Outlet<NSButton> (update, "btnIgnore").PerformClick (null);
					Assert.Equal (release.InnerVer, AirConfig.Shares.IgnoreVersion);
					Assert.False (update.Window.IsVisible);

					Assert.Same (update, Check (false));
					var fromMenu = Check (true); // the menu offers it still
					Assert.True (fromMenu.Window.IsVisible);
					fromMenu.Window.Close ();

					// A forced update cannot be ignored: it closes every other window and its modal session ends when
					// its own window closes.
					release.ForceUpdate = true;
					var forced = Check (false);
					Assert.True (Turn (() => App.Windows.All (w => w.IsVisible == (w == forced.Window))));
					Assert.True (Outlet<NSButton> (forced, "btnIgnore").Hidden);
					Assert.NotEqual (IntPtr.Zero, forced.ModalSession);
					forced.Window.Close ();
					Assert.Equal (IntPtr.Zero, forced.ModalSession);
				} finally {
					TestCloud.State.Releases.Clear ();
					AppDelegate.Shares.UpdateSoftController = null;
					AirConfig.Shares.IgnoreVersion = 0;
					AirSocket.Shares.IsForceUpdate = false;
				}
			});
		}

		[Fact]
		public void ADownloadWhoseMD5IsNotTheAnnouncedOneIsDeletedAndNotOpened ()
		{
			AsTheProgram (() => {
				try {
					var release = AddRelease (30, new byte [] { 1, 2, 3 });
					var update = Check (true);
					File.WriteAllBytes (TestCloud.State.FilePath (release.File), new byte [] { 4, 5, 6 }); // changed since the check
					var button = Outlet<NSButton> (update, "btnUpdate");

					Assert.Empty (Opened (() => button.PerformClick (null), () => button.Enabled));
					Assert.Empty (Directory.GetFiles (Folder.UpdateFolder));
					Assert.True (update.Window.IsVisible);
				} finally {
					TestCloud.State.Releases.Clear ();
					AppDelegate.Shares.UpdateSoftController = null;
				}
			});
		}

		[Fact]
		public void FeedbackUploadsThePickedPictureAndPostsTheReportWithIt ()
		{
			AsTheProgram (() => {
				// The page the window loads came in the HTML pack the launch unpacked.
				Assert.True (File.Exists (ResourcesHelper.GetHtmlResource ("Feedback.html")));
				Choose ("feedback");
				var feedback = AppDelegate.Shares.Feedback;
				Assert.True (feedback.Window.IsVisible);
				var page = Outlet<TBWebView> (feedback, "webFeedback");
				var picture = RandomNumberGenerator.GetBytes (2000);
				File.WriteAllBytes (Path.Combine (TestHome.Path, "screen.png"), picture);
				TaskInfo uploaded = null;
				TaskActionDelegate completed = (task, e) => uploaded = task.Status == TaskStatusEnum.Completed ? task : uploaded;
				TransferManager.ShareInstance.TaskUpdate += completed;
				try {
					// The page's script, as the page sends it: "Add picture", then the user picks it in the open panel.
					page.SendMessage (new NSString ("{\"action\":\"triggerActive\",\"operation\":\"11\"}"));
					NSOpenPanel panel = null;
					Assert.True (Turn (() => (panel = feedback.Window.AttachedSheet as NSOpenPanel) != null));
					panel.DirectoryUrl = NSUrl.FromFilename (TestHome.Path);
					panel.NameFieldStringValue = "screen.png";
					panel.Ok (null);
					Assert.True (Turn (() => uploaded != null), "the picture was not uploaded");

					var content = "It stops " + Guid.NewGuid ();
					page.SendMessage (new NSString (new JObject {
						["action"] = "sendFeedback", ["feedbackType"] = "1", ["content"] = content, ["email"] = "user@example.com",
						["uploadLog"] = "0", ["lang"] = "en", ["deviceId"] = "",
					}.ToString ()));
					JObject report = null;
					Assert.True (Turn (() => (report = TestCloud.State.Reports.Values.FirstOrDefault (r => (string) r ["content"] == content)) != null
						&& ((JArray) report ["keys"]).Count > 0 && !feedback.IsSubmit), "no report with the picture");
					Assert.Equal ("user@example.com", (string) report ["email"]);
					Assert.Equal (uploaded.CloudKey, (string) report ["keys"] [0]);
					Assert.Equal (picture, File.ReadAllBytes (TestCloud.State.FilePath (Path.Combine ("uploads", uploaded.CloudKey))));
				} finally {
					TransferManager.ShareInstance.TaskUpdate -= completed;
					feedback.Window.Close ();
				}
			});
		}

		[Fact]
		public void UploadLogAttachesTheZippedLogsToTheIssue ()
		{
			AsTheProgram (() => {
				File.WriteAllText (Path.Combine (Folder.LogsFolder, "Log-upload.log"), "a line of the log");
				Choose ("uploadlog");
				var upload = App.Windows.Where (w => w.IsVisible).Select (w => w.WindowController).OfType<UploadLogController> ().Single ();
				Outlet<NSTextField> (upload, "txtDate").StringValue = "2024/05/02";
				Outlet<NSTextField> (upload, "txtTime").StringValue = "10:15";

				Outlet<NSTextField> (upload, "txtBugType").StringValue = "GV";
				Outlet<NSTextField> (upload, "txtBugId").StringValue = "17";
				Outlet<NSButton> (upload, "btnUpload").PerformClick (null);
				Assert.Equal ("Success", Outlet<NSTextField> (upload, "lblStatus").StringValue);
				var attached = Directory.GetFiles (TestCloud.State.FilePath (Path.Combine ("jira", "GV-17")), "Mac-*-20240502-1015.zip").Single ();
				using (var zip = ZipFile.OpenRead (attached))
					Assert.Contains (zip.Entries, e => e.Name == "Log-upload.log");
				upload.Window.Close ();
			});
		}

		/// <summary>
		/// At launch (AppDelegate.deleteHistory) the browser plugin's liver logs older than seven days go, with the date
		/// in the third dot piece (liver.log.&lt;date&gt;_&lt;time&gt;) or the third underscore piece; a name whose
		/// third underscore piece holds no date is passed over and stops none of the others.
		/// </summary>
		[Fact]
		public void OldLiverLogsArePrunedAtLaunchPastANameWithoutADate ()
		{
			string named (string form, int daysAgo) => Path.Combine (Folder.LogsFolder, string.Format (form, DateTime.Now.AddDays (-daysAgo).ToString ("yyyyMMdd")));
			var old = new [] { named ("liver.log.{0}_180142", 10), named ("liver_1_{0}_180142.log", 10), named ("liver_2_{0}_180142.log", 10), named ("liver_3_{0}_180142.log", 10) };
			var undated = named ("liver_113_1_2_2.log.{0}_180142", 10);
			var recent = named ("liver_1_{0}_180142.log", 2);
			var all = old.Append (undated).Append (recent).ToArray ();
			foreach (var file in all)
				File.WriteAllText (file, "");
			try {
				Log.DeleteHistoryLog (DateTime.Now.AddDays (-7).ToString ("yyyyMMdd").ToInt32 ());

				Assert.All (old, file => Assert.False (File.Exists (file), Path.GetFileName (file) + " was kept"));
				Assert.True (File.Exists (recent));
			} finally {
				foreach (var file in all)
					File.Delete (file);
			}
		}
	}
}
