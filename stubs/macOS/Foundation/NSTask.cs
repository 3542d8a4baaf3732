// Stand-in for the macOS Foundation framework: NSTask, NSPipe and NSFileHandle (a child process through System.Diagnostics.Process), holding only the members this program calls.
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace Foundation
{
	public class NSTask : NSObject
	{
		Process process;

		public string LaunchPath { get; set; }
		public string [] Arguments { get; set; }
		public string CurrentDirectoryPath { get; set; }
		public NSObject StandardOutput { get; set; }

		// Like macOS, a launch path that is not an executable file fails the launch with an exception.
		// A macOS system tool (/usr/sbin/lsof) is found under its own name on this host's PATH.
		// The stand-in's macOS tools this host lacks (open) are in usr/bin under the app folder, first on the task's PATH.
		public void Launch ()
		{
			if (process != null)
				throw new InvalidOperationException ("task already launched");
			var path = HostPath (LaunchPath);
			if (path == null)
				throw new InvalidOperationException ("launch path not accessible: " + LaunchPath);
			var info = new ProcessStartInfo (path) { UseShellExecute = false };
			info.Environment ["PATH"] = Path.Join (AppContext.BaseDirectory, "usr", "bin") + Path.PathSeparator + Environment.GetEnvironmentVariable ("PATH");
			foreach (var a in Arguments ?? Array.Empty<string> ())
				info.ArgumentList.Add (a);
			if (!string.IsNullOrEmpty (CurrentDirectoryPath))
				info.WorkingDirectory = CurrentDirectoryPath;
			var pipe = StandardOutput as NSPipe;
			info.RedirectStandardOutput = pipe != null;
			try {
				process = Process.Start (info);
			} catch (Win32Exception ex) {
				throw new InvalidOperationException ("launch path not accessible: " + LaunchPath, ex);
			}
			if (pipe != null)
				pipe.Attach (process.StandardOutput.BaseStream);
		}

		static string HostPath (string launchPath)
		{
			if (string.IsNullOrEmpty (launchPath) || File.Exists (launchPath))
				return string.IsNullOrEmpty (launchPath) ? null : launchPath;
			var name = Path.GetFileName (launchPath);
			foreach (var dir in (Environment.GetEnvironmentVariable ("PATH") ?? "").Split (Path.PathSeparator))
				if (dir.Length > 0 && File.Exists (Path.Combine (dir, name)))
					return Path.Combine (dir, name);
			return null;
		}

		public void WaitUntilExit () => process?.WaitForExit ();
	}

	public class NSPipe : NSObject
	{
		public NSPipe ()
		{
			ReadHandle = new NSFileHandle ();
		}

		public NSFileHandle ReadHandle { get; }

		internal void Attach (Stream stream) => ReadHandle.Attach (stream);
	}

	public class NSFileHandle : NSObject
	{
		readonly ManualResetEventSlim attached = new ManualResetEventSlim (false);
		Stream stream;

		internal NSFileHandle () { }

		internal void Attach (Stream s)
		{
			stream = s;
			attached.Set ();
		}

		// Blocks until the writing end closes (the task exits), as on macOS.
		public NSData ReadDataToEndOfFile ()
		{
			attached.Wait ();
			return NSData.FromStream (stream);
		}

		public void CloseFile ()
		{
			stream?.Dispose ();
		}
	}
}
