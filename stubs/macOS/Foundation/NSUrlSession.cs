// Stand-in for the macOS Foundation framework: NSUrlSession, its configuration, data tasks and delegates (HTTP through .NET's HttpClient; delegate calls on the loading thread, as on a session's own delegate queue), holding only the members this program calls.
// Server certificates are checked by .NET's default policy, as the system's default handling does, so no server-trust challenge reaches the delegate.
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Foundation
{
	public enum NSUrlSessionResponseDisposition : long
	{
		Cancel = 0,
		Allow = 1,
	}

	public enum NSUrlSessionAuthChallengeDisposition : long
	{
		UseCredential = 0,
		PerformDefaultHandling = 1,
		CancelAuthenticationChallenge = 2,
	}

	public class NSOperationQueue : NSObject
	{
	}

	public class NSUrlSessionConfiguration : NSObject
	{
		NSUrlSessionConfiguration () { }

		public static NSUrlSessionConfiguration DefaultSessionConfiguration => new NSUrlSessionConfiguration ();

		public double TimeoutIntervalForRequest { get; set; } = 60;
	}

	public class NSUrlSessionDelegate : NSObject
	{
		public virtual void DidReceiveChallenge (NSUrlSession session, NSUrlAuthenticationChallenge challenge, Action<NSUrlSessionAuthChallengeDisposition, NSUrlCredential> completionHandler) { }
	}

	public class NSUrlSessionTaskDelegate : NSUrlSessionDelegate
	{
		public virtual void DidCompleteWithError (NSUrlSession session, NSUrlSessionTask task, NSError error) { }
	}

	public class NSUrlSessionDataDelegate : NSUrlSessionTaskDelegate
	{
		public virtual void DidReceiveResponse (NSUrlSession session, NSUrlSessionDataTask dataTask, NSUrlResponse response, Action<NSUrlSessionResponseDisposition> completionHandler)
		{
			completionHandler?.Invoke (NSUrlSessionResponseDisposition.Allow);
		}

		public virtual void DidReceiveData (NSUrlSession session, NSUrlSessionDataTask dataTask, NSData data) { }
	}

	public class NSUrlSession : NSObject
	{
		readonly NSUrlSessionDelegate del;

		NSUrlSession (NSUrlSessionConfiguration configuration, NSUrlSessionDelegate sessionDelegate)
		{
			Configuration = configuration;
			del = sessionDelegate;
		}

		public static NSUrlSession FromConfiguration (NSUrlSessionConfiguration configuration, NSUrlSessionDelegate sessionDelegate, NSOperationQueue delegateQueue)
		{
			return new NSUrlSession (configuration ?? NSUrlSessionConfiguration.DefaultSessionConfiguration, sessionDelegate);
		}

		public NSUrlSessionConfiguration Configuration { get; }

		internal NSUrlSessionDelegate Delegate => del;

		public NSUrlSessionDataTask CreateDataTask (NSUrlRequest request) => new NSUrlSessionDataTask (this, request);
	}

	public class NSUrlSessionTask : NSObject
	{
		private protected readonly NSUrlSession session;
		private protected readonly NSUrlRequest request;
		private protected readonly CancellationTokenSource cancel = new CancellationTokenSource ();
		int started;

		internal NSUrlSessionTask (NSUrlSession session, NSUrlRequest request)
		{
			this.session = session;
			this.request = request;
		}

		public NSUrlRequest OriginalRequest => request;
		public NSUrlResponse Response { get; private protected set; }
		public NSError Error { get; private protected set; }

		public void Resume ()
		{
			if (Interlocked.Exchange (ref started, 1) != 0)
				return;
			Task.Run (() => Run ());
		}

		public void Cancel () => cancel.Cancel ();

		private protected virtual Task Run () => Task.CompletedTask;
	}

	public class NSUrlSessionDataTask : NSUrlSessionTask, UrlLoader.IReceiver
	{
		internal NSUrlSessionDataTask (NSUrlSession session, NSUrlRequest request) : base (session, request) { }

		NSUrlSessionDataDelegate DataDelegate => session.Delegate as NSUrlSessionDataDelegate;

		private protected override Task Run ()
		{
			return UrlLoader.Load (request, this, cancel.Token);
		}

		void UrlLoader.IReceiver.SentBody (long written, long totalWritten, long totalExpected) { }

		bool UrlLoader.IReceiver.Response (NSUrlResponse response)
		{
			Response = response;
			var d = DataDelegate;
			if (d == null)
				return true;
			var disposition = NSUrlSessionResponseDisposition.Cancel;
			using (var answered = new ManualResetEventSlim (false)) {
				d.DidReceiveResponse (session, this, response, r => {
					disposition = r;
					answered.Set ();
				});
				// The task waits for the delegate's answer, as on macOS.
				WaitHandle.WaitAny (new [] { answered.WaitHandle, cancel.Token.WaitHandle });
			}
			if (disposition != NSUrlSessionResponseDisposition.Allow) {
				cancel.Cancel ();
				((UrlLoader.IReceiver) this).Failed (new NSError (new NSString (NSError.NSUrlErrorDomain), -999));
				return false;
			}
			return true;
		}

		void UrlLoader.IReceiver.Data (NSData data) => DataDelegate?.DidReceiveData (session, this, data);

		void UrlLoader.IReceiver.Finished () => (session.Delegate as NSUrlSessionTaskDelegate)?.DidCompleteWithError (session, this, null);

		void UrlLoader.IReceiver.Failed (NSError error)
		{
			Error = error;
			(session.Delegate as NSUrlSessionTaskDelegate)?.DidCompleteWithError (session, this, error);
		}
	}
}
