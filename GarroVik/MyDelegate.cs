/*
 * Collects one NSUrlSession data task's response, body and error, and lets another thread block
 * until the task ends. Completion comes from whichever happens first: DidCompleteWithError or a
 * main-thread timer started in the constructor. Both call Complete, which sets the event once so
 * WaitOne returns. SendSynchronousRequestResult carries the collected objects and disposes them
 * together.
 */
using System;

using Foundation;
using System.Threading;
using Security;

namespace GarroVik
{
	public class MyUrlSessionDelegate : NSUrlSessionDataDelegate
	{
		/// <summary>
		/// Stays null until the first chunk arrives, so an empty body leaves Data null.
		/// </summary>
		private NSMutableData m_Data;
		private NSError m_Error;
		private NSUrlResponse m_Response;
		/// <summary>
		/// Nulled right after it is set, so later WaitOne calls return at once through the null
		/// check.
		/// </summary>
		private ManualResetEvent m_BlockEvent;
		/// <summary>
		/// Makes Complete run only once, whether the timer or the task finishes first.
		/// </summary>
		private bool m_blCanceled;

		public NSMutableData Data{
			get{
				return m_Data;
			}
			set{
				m_Data = value;
			}
		}

		public NSError Error{
			get{ 
				return m_Error;
			}
			set{
				m_Error = value;
			}
		}

		public NSUrlResponse Response{
			get{
				return m_Response;
			}
			set{ 
				m_Response = value; 
			}
		}

		public MyUrlSessionDelegate (int timeOut)
		{
			m_BlockEvent = new ManualResetEvent (false);
			// The scheduled timer needs a run loop, which the main thread has. Its interval is in
			// seconds, whereas WaitOne(int) takes milliseconds.
			InvokeOnMainThread (delegate {
				NSTimer.CreateScheduledTimer (timeOut, obj =>
				{
					Complete();
				});
			});
		}

		public void WaitOne()
		{
			m_BlockEvent?.WaitOne ();
		}

		public void WaitOne(int timeOut)
		{
			m_BlockEvent?.WaitOne (timeOut);
		}

		/// <summary>
		/// Releases waiters without setting m_blCanceled. A later Complete then only sets the flag,
		/// because the event is already null.
		/// </summary>
		public void Cancel(){
			if (m_BlockEvent != null) {
				m_BlockEvent.Set ();
				m_BlockEvent = null;
			}
		}

		private void Complete ()
		{
			if (m_blCanceled) {
				return;
			}
			m_blCanceled = true;

			if (m_BlockEvent != null) {
				m_BlockEvent.Set ();
				m_BlockEvent = null;
			}
		}

		public override void DidReceiveResponse (NSUrlSession session, NSUrlSessionDataTask dataTask, NSUrlResponse response, Action<NSUrlSessionResponseDisposition> completionHandler)
		{
			Response = response;
			completionHandler (NSUrlSessionResponseDisposition.Allow);
		}

		public override void DidReceiveChallenge (NSUrlSession session, NSUrlAuthenticationChallenge challenge, Action<NSUrlSessionAuthChallengeDisposition, NSUrlCredential> completionHandler)
		{
			// Server-trust challenges are evaluated here; other kinds get the default handling.
			if (challenge.ProtectionSpace.AuthenticationMethod == NSUrlProtectionSpace.AuthenticationMethodServerTrust) {

				SecTrust trust = challenge.ProtectionSpace.ServerSecTrust;

				// Accepts the server chain only if the system's evaluation passes. Otherwise
				// cancelling the challenge makes the task end with an error in
				// DidCompleteWithError.
				if (CheckValidation (trust)) {
					var credential = NSUrlCredential.FromTrust (trust);
					completionHandler (NSUrlSessionAuthChallengeDisposition.UseCredential, credential);
				} else {
					completionHandler (NSUrlSessionAuthChallengeDisposition.CancelAuthenticationChallenge, null);
				}
			} else {
				completionHandler (NSUrlSessionAuthChallengeDisposition.PerformDefaultHandling, null);
			}
		}

		private bool CheckValidation(SecTrust trust)
		{
			if (trust == null) {
				return false;
			}
			SecTrustResult result = trust.Evaluate ();
			// Proceed means the certificate was explicitly trusted. Unspecified means the default
			// evaluation passed with no user setting.
			return result == SecTrustResult.Proceed || result == SecTrustResult.Unspecified;
		}

		public override void DidReceiveData (NSUrlSession session, NSUrlSessionDataTask dataTask, NSData data)
		{
			if (Data == null) {
				Data = new NSMutableData ();
			}
			Data.AppendData (data);
		}

		public override void DidCompleteWithError (NSUrlSession session, NSUrlSessionTask task, NSError error)
		{
			Error = error;
			Complete ();
		}
	}

	public struct SendSynchronousRequestResult
	{
		private NSData mData;
		private NSError mError;
		private NSUrlResponse mResponse;

		public NSData Data {
			get {
				return mData;
			}

			set {
				mData = value;
			}
		}

		public NSError Error {
			get {
				return mError;
			}

			set {
				mError = value;
			}
		}

		public NSUrlResponse Response {
			get {
				return mResponse;
			}

			set {
				mResponse = value;
			}
		}

		/// <summary>
		/// Each non-null native object is disposed. Struct copies share these references, so only
		/// one copy should call Dispose.
		/// </summary>
		public void Dispose(){
			if (Data != null) {
				Data.Dispose ();
			}
			if (Response != null) {
				Response.Dispose ();
			}
			if (Error != null) {
				Error.Dispose ();
			}
		}
	}
}
