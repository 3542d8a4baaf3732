// Stand-in for the macOS Foundation framework: NSUrlConnection and its delegates (HTTP through .NET's HttpClient, delegate calls on the run loop of the starting thread), holding only the members this program calls.
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Foundation
{
	public class NSUrlConnectionDelegate : NSObject
	{
		public virtual void FailedWithError (NSUrlConnection connection, NSError error) { }
	}

	public class NSUrlConnectionDataDelegate : NSUrlConnectionDelegate
	{
		public virtual void ReceivedResponse (NSUrlConnection connection, NSUrlResponse response) { }
		public virtual void ReceivedData (NSUrlConnection connection, NSData data) { }
		public virtual void FinishedLoading (NSUrlConnection connection) { }
		public virtual void SentBodyData (NSUrlConnection connection, nint bytesWritten, nint totalBytesWritten, nint totalBytesExpectedToWrite) { }
	}

	public class NSUrlConnection : NSObject, UrlLoader.IReceiver
	{
		readonly NSUrlRequest request;
		readonly NSUrlConnectionDelegate del;
		readonly CancellationTokenSource cancel = new CancellationTokenSource ();
		bool onMainLoop;
		int started;

		public NSUrlConnection (NSUrlRequest request, NSUrlConnectionDelegate connectionDelegate, bool startImmediately)
		{
			this.request = request;
			del = connectionDelegate;
			if (startImmediately)
				Start ();
		}

		public static NSUrlConnection FromRequest (NSUrlRequest request, NSUrlConnectionDelegate connectionDelegate)
		{
			return new NSUrlConnection (request, connectionDelegate, true);
		}

		public static NSData SendSynchronousRequest (NSUrlRequest request, out NSUrlResponse response, out NSError error)
		{
			return UrlLoader.LoadSync (request, out response, out error);
		}

		// The delegate is called on the main loop when the connection starts on the main thread;
		// from a worker thread (which has no run loop of its own here) it is called on the loading thread.
		public void Start ()
		{
			if (Interlocked.Exchange (ref started, 1) != 0)
				return;
			onMainLoop = MainLoop.IsMainThread;
			Task.Run (() => UrlLoader.Load (request, this, cancel.Token));
		}

		public void Cancel ()
		{
			cancel.Cancel ();
		}

		void Deliver (Action<NSUrlConnectionDelegate> call)
		{
			if (del == null || cancel.IsCancellationRequested)
				return;
			if (onMainLoop)
				MainLoop.Post (() => {
					if (!cancel.IsCancellationRequested)
						call (del);
				});
			else
				call (del);
		}

		void UrlLoader.IReceiver.SentBody (long written, long totalWritten, long totalExpected)
			=> Deliver (d => (d as NSUrlConnectionDataDelegate)?.SentBodyData (this, (nint) written, (nint) totalWritten, (nint) totalExpected));

		bool UrlLoader.IReceiver.Response (NSUrlResponse response)
		{
			Deliver (d => (d as NSUrlConnectionDataDelegate)?.ReceivedResponse (this, response));
			return true;
		}

		void UrlLoader.IReceiver.Data (NSData data) => Deliver (d => (d as NSUrlConnectionDataDelegate)?.ReceivedData (this, data));

		void UrlLoader.IReceiver.Finished () => Deliver (d => (d as NSUrlConnectionDataDelegate)?.FinishedLoading (this));

		void UrlLoader.IReceiver.Failed (NSError error)
		{
			if (error.Code != -999)
				Deliver (d => d.FailedWithError (this, error));
		}
	}
}
