// Stand-in for the macOS Foundation framework: NSUrlSession, its tasks and delegates (the delegate methods the program overrides; no built code starts a session), holding only the members this program calls.
using System;

namespace Foundation
{
	public enum NSUrlSessionResponseDisposition : long
	{
		Allow = 1,
	}

	public enum NSUrlSessionAuthChallengeDisposition : long
	{
		UseCredential = 0,
		PerformDefaultHandling = 1,
		CancelAuthenticationChallenge = 2,
	}

	public class NSUrlSession : NSObject
	{
	}

	public class NSUrlSessionTask : NSObject
	{
	}

	public class NSUrlSessionDataTask : NSUrlSessionTask
	{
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
		public virtual void DidReceiveResponse (NSUrlSession session, NSUrlSessionDataTask dataTask, NSUrlResponse response, Action<NSUrlSessionResponseDisposition> completionHandler) { }

		public virtual void DidReceiveData (NSUrlSession session, NSUrlSessionDataTask dataTask, NSData data) { }
	}
}
