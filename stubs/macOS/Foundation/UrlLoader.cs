// Stand-in for the macOS Foundation framework: the URL loading system behind NSUrlConnection and NSUrlSession, handed on to .NET's HttpClient, holding only the members this program calls.
// Errors come back as NSURLErrorDomain errors with the codes macOS uses; HTTP statuses of any value are replies, not errors.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Threading;
using System.Threading.Tasks;

namespace Foundation
{
	internal static class UrlLoader
	{
		internal interface IReceiver
		{
			void SentBody (long written, long totalWritten, long totalExpected);
			bool Response (NSUrlResponse response);
			void Data (NSData data);
			void Finished ();
			void Failed (NSError error);
		}

		static readonly HttpClient client = new HttpClient (new SocketsHttpHandler {
			AllowAutoRedirect = true,
			UseCookies = true,
			CookieContainer = new CookieContainer (),
			AutomaticDecompression = DecompressionMethods.All,
		}) { Timeout = Timeout.InfiniteTimeSpan };

		// Loads request, reporting to receiver as the reply arrives; the timeout is the request's idle time.
		internal static async Task Load (NSUrlRequest request, IReceiver receiver, CancellationToken cancel)
		{
			var url = request?.Url;
			if (url?.Uri == null || (url.Uri.Scheme != "http" && url.Uri.Scheme != "https")) {
				receiver.Failed (Error (-1002, "unsupported URL", url));
				return;
			}
			var timeout = request.TimeoutInterval > 0 ? TimeSpan.FromSeconds (request.TimeoutInterval) : TimeSpan.FromSeconds (60);
			using (var idle = CancellationTokenSource.CreateLinkedTokenSource (cancel)) {
				idle.CancelAfter (timeout);
				try {
					using (var message = Build (request, receiver, idle, timeout))
					using (var reply = await client.SendAsync (message, HttpCompletionOption.ResponseHeadersRead, idle.Token).ConfigureAwait (false)) {
						idle.CancelAfter (timeout);
						if (!receiver.Response (MakeResponse (url, reply)))
							return;
						using (var body = await reply.Content.ReadAsStreamAsync (idle.Token).ConfigureAwait (false)) {
							var buffer = new byte [65536];
							int n;
							while ((n = await body.ReadAsync (buffer, 0, buffer.Length, idle.Token).ConfigureAwait (false)) > 0) {
								idle.CancelAfter (timeout);
								var chunk = new byte [n];
								Buffer.BlockCopy (buffer, 0, chunk, 0, n);
								receiver.Data (new NSData (chunk, n));
							}
						}
					}
					receiver.Finished ();
				} catch (Exception ex) when (ex is OperationCanceledException || ex is HttpRequestException || ex is IOException || ex is AuthenticationException) {
					if (cancel.IsCancellationRequested)
						receiver.Failed (Error (-999, "cancelled", url));
					else
						receiver.Failed (ToError (ex, url));
				}
			}
		}

		// The reply in one piece, as NSURLConnection's synchronous call gives it.
		internal static NSData LoadSync (NSUrlRequest request, out NSUrlResponse response, out NSError error)
		{
			var r = new Collector ();
			Task.Run (() => Load (request, r, CancellationToken.None)).GetAwaiter ().GetResult ();
			response = r.Reply;
			error = r.Error;
			return r.Error != null ? null : r.Body;
		}

		sealed class Collector : IReceiver
		{
			internal NSUrlResponse Reply;
			internal NSError Error;
			internal NSMutableData Body = new NSMutableData ();

			public void SentBody (long written, long totalWritten, long totalExpected) { }
			public bool Response (NSUrlResponse response) { Reply = response; return true; }
			public void Data (NSData data) => Body.AppendData (data);
			public void Finished () { }
			public void Failed (NSError error) => Error = error;
		}

		static HttpRequestMessage Build (NSUrlRequest request, IReceiver receiver, CancellationTokenSource idle, TimeSpan timeout)
		{
			var message = new HttpRequestMessage (new HttpMethod (string.IsNullOrEmpty (request.HttpMethod) ? "GET" : request.HttpMethod.ToUpperInvariant ()), request.Url.Uri);
			if (request.Body != null)
				message.Content = new ProgressContent (request.Body.ToArray (), receiver, idle, timeout);
			foreach (var h in request.HeaderList) {
				if (h.Key.StartsWith ("Content-", StringComparison.OrdinalIgnoreCase)) {
					if (message.Content == null || string.Equals (h.Key, "Content-Length", StringComparison.OrdinalIgnoreCase))
						continue;
					message.Content.Headers.Remove (h.Key);
					message.Content.Headers.TryAddWithoutValidation (h.Key, h.Value);
				} else {
					message.Headers.Remove (h.Key);
					message.Headers.TryAddWithoutValidation (h.Key, h.Value);
				}
			}
			if (message.Content != null && message.Content.Headers.ContentType == null)
				message.Content.Headers.TryAddWithoutValidation ("Content-Type", "application/x-www-form-urlencoded");
			return message;
		}

		// A request body that reports its upload progress (NSURLConnection's didSendBodyData).
		sealed class ProgressContent : HttpContent
		{
			readonly byte [] data;
			readonly IReceiver receiver;
			readonly CancellationTokenSource idle;
			readonly TimeSpan timeout;

			internal ProgressContent (byte [] data, IReceiver receiver, CancellationTokenSource idle, TimeSpan timeout)
			{
				this.data = data;
				this.receiver = receiver;
				this.idle = idle;
				this.timeout = timeout;
			}

			protected override async Task SerializeToStreamAsync (Stream stream, TransportContext context)
			{
				long sent = 0;
				while (sent < data.Length) {
					int n = (int) Math.Min (65536, data.Length - sent);
					await stream.WriteAsync (data, (int) sent, n).ConfigureAwait (false);
					sent += n;
					idle.CancelAfter (timeout);
					receiver.SentBody (n, sent, data.Length);
				}
			}

			protected override bool TryComputeLength (out long length)
			{
				length = data.Length;
				return true;
			}
		}

		static NSHttpUrlResponse MakeResponse (NSUrl url, HttpResponseMessage reply)
		{
			var headers = new NSMutableDictionary ();
			foreach (var h in reply.Headers.Concat (reply.Content.Headers))
				headers.Add (new NSString (h.Key), new NSString (string.Join (", ", h.Value)));
			var final = reply.RequestMessage?.RequestUri;
			var replyUrl = final != null && final.AbsoluteUri != url.Uri.AbsoluteUri ? NSUrl.FromString (final.AbsoluteUri) ?? url : url;
			var type = reply.Content.Headers.ContentType;
			return new NSHttpUrlResponse (replyUrl, (nint) (int) reply.StatusCode, headers, type?.MediaType, reply.Content.Headers.ContentLength ?? -1, type?.CharSet);
		}

		static NSError ToError (Exception ex, NSUrl url)
		{
			if (ex is OperationCanceledException)
				return Error (-1001, "The request timed out.", url);
			for (var e = ex; e != null; e = e.InnerException) {
				if (e is AuthenticationException)
					return Error (-1200, "An SSL error has occurred and a secure connection to the server cannot be made.", url);
				if (e is SocketException se) {
					switch (se.SocketErrorCode) {
					case SocketError.HostNotFound:
					case SocketError.NoData:
					case SocketError.TryAgain:
						return Error (-1003, "A server with the specified hostname could not be found.", url);
					case SocketError.ConnectionRefused:
						return Error (-1004, "Could not connect to the server.", url);
					case SocketError.TimedOut:
						return Error (-1001, "The request timed out.", url);
					case SocketError.NetworkUnreachable:
					case SocketError.NetworkDown:
					case SocketError.HostUnreachable:
						return Error (-1009, "The Internet connection appears to be offline.", url);
					case SocketError.ConnectionReset:
					case SocketError.ConnectionAborted:
						return Error (-1005, "The network connection was lost.", url);
					}
				}
			}
			if (ex is HttpRequestException hre && hre.HttpRequestError == HttpRequestError.ResponseEnded)
				return Error (-1005, "The network connection was lost.", url);
			return Error (-1, "An unknown error occurred.", url);
		}

		static NSError Error (nint code, string description, NSUrl url)
		{
			var info = new NSMutableDictionary ();
			info.Add (new NSString ("NSLocalizedDescription"), new NSString (description));
			if (url != null) {
				info.Add (new NSString ("NSErrorFailingURLKey"), url);
				info.Add (new NSString ("NSErrorFailingURLStringKey"), new NSString (url.AbsoluteString));
			}
			return new NSError (new NSString (NSError.NSUrlErrorDomain), code, info);
		}
	}
}
