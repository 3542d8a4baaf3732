/*
 * Wraps the platform's HTTP APIs behind one shared helper instance that sends GET and POST
 * requests, uploads a file as multipart form data, downloads a file to disk, and decodes responses
 * into `ExecuteResult` values. Most request paths build the URL first: `CheckDomain` applies the
 * domain check, `AppendBasicInfoToUrl` adds common query parameters and the token, and `GetString`
 * can also add a timestamp. They then send synchronously inside an autorelease pool and turn any
 * HTTP status other than 200 into an `NSError` whose code is the negated status. The JSON-decoding
 * paths read a result code from the body. On codes 40001 or 40002 they refresh the token through
 * `AirSocket.Shares` and call themselves again with one fewer try left. Every call blocks its
 * thread until the response arrives or the timeout expires.
 */
using System;
using System.Threading;
using System.Security.Cryptography;
using Foundation;
using System.Net;
using System.IO;
using System.IO.Compression;
using ObjCRuntime;
using System.Timers;
using SeldeVia;
using System.Collections.Specialized;
using System.Text;
using CoreFoundation;
using GarroVik;
using Newtonsoft.Json.Linq;

namespace GarroVik
{
    /// <summary>
    /// ネットワーク接続補助クラス
    /// </summary>
    public class WebHelper : NSObject
    {
        #region Public Property

        /// <summary>
        /// インスタンスを取得
        /// </summary>
        static WebHelper _shares = null;
        /// <summary>
        /// Lock object used only while `Shares` creates the single instance, so two threads
        /// reaching the getter at once cannot both construct one.
        /// </summary>
        static readonly object padlock = new object();
        /// <summary>
        /// Lazily created shared instance using double-checked locking. The outer null test skips
        /// the lock once the instance exists, and the inner test stops a second thread that waited
        /// on the lock from creating another instance.
        /// </summary>
        public static WebHelper Shares
        {
            get
            {
                if (_shares == null)
                {
                    lock (padlock)
                    {
                        if (_shares == null)
                        {
                            _shares = new WebHelper();
                        }
                    }
                }
                return _shares;
            }
        }

        /// <summary>
        /// Returns the URL-encoded form of the value. If `HttpUtility` throws, the exception is
        /// written to the console and the original value comes back unchanged, so callers always
        /// get a string rather than an exception.
        /// </summary>
        public string UrlEncode(string value)
        {
            string returnValue = value;
            try
            {
                returnValue = System.Web.HttpUtility.UrlEncode(value);
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.ToString());
            }
            return returnValue;
        }

        /// <summary>
        /// Reverses `UrlEncode` with the same fallback: if decoding throws, the input is returned
        /// as given and the error goes to the console.
        /// </summary>
        public string UrlDecode(string value)
        {
            string returnValue = value;
            try
            {
                returnValue = System.Web.HttpUtility.UrlDecode(value);
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.ToString());
            }
            return returnValue;
        }


        /// <summary>
        /// Decodes HTML entities, for example "&amp;amp;" becomes "&amp;". On an exception it logs
        /// to the console and returns the input untouched.
        /// </summary>
        public string HtmlDecode(string value) {
            string returnValue = value;
            try
            {
                returnValue = System.Web.HttpUtility.HtmlDecode(value);
            }
            catch (Exception ex)
            {
                System.Console.WriteLine("HtmlWithDecoding Error:{0}", ex.ToString());
            }
            return returnValue;
        }

        /// <summary>
        /// Downloads the URL's body and writes it to `path`. It returns true only when the request
        /// produced non-empty data with no error, the data was saved, and the temporary file could
        /// replace the destination. Any other outcome returns false and leaves any existing file at
        /// `path` in place unless the failure happened after the delete.
        /// </summary>
        public Boolean DownloadFileForSync(String url, String path)
        {
            if (!url.StartsWith("http", StringComparison.OrdinalIgnoreCase) && !url.StartsWith("https", StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            // Sends a 30-second GET through the `NSUrlSession` path (`downloadFile` true).
            // `useUtrlSession` is false, so `AppendBasicInfoToUrl` is skipped, but `CheckDomain`
            // is still applied to the URL.
            SendSynchronousRequestResult synReslut= SendSyndwonloadFileForduest(url, 30, "", false, true);
            Boolean returnValue = false;
            // A non-200 status becomes an `Error` inside the sender, so an error page body is
            // never written to disk here.
            if (   synReslut.Error == null
                && synReslut.Data != null
                && synReslut.Data.Length > 0)
            {
                try
                {
                    // Save Tem File
                    String tempFilePath = path + ".temp";


                    NSError error;
                    // The body is written to "path.temp" first, so an interrupted save cannot
                    // leave a half-written file at the final path.
                    synReslut.Data.Save(tempFilePath, true, out error);
                    if (error == null)
                    {
                        // Delete dest
                        if (System.IO.File.Exists(path))
                        {
                            // The existing destination is removed before `File.Move`, because
                            // `File.Move` throws when the target already exists.
                            System.IO.File.Delete(path);
                        }

                        // Move to destination path
                        if (tempFilePath.IsNotEmpty()
                            && System.IO.File.Exists(tempFilePath))
                        {
                            System.IO.File.Move(tempFilePath, path);
                        }
                        // This is reached only when the save reported no error. If the delete or
                        // the move throws, control jumps to the catch and the method returns
                        // false.
                        returnValue = true;
                    }
                }
                catch (Exception ex)
                {
                    System.Console.WriteLine("DownloadFileForSync error:{0}", ex.ToString());
                }
            }

            // The result owns the downloaded data and is disposed on every path after the checks,
            // whether or not the save succeeded.
            synReslut.Dispose();
            
            return returnValue;
        }

        /// <summary>
        /// Core synchronous sender used by `GetString`. It returns the response body, or null for
        /// an empty URL or on an exception, and reports failures through `error`. Exceptions are
        /// logged and swallowed, so callers must test `error` and the return value rather than rely
        /// on a throw.
        /// </summary>
        private NSData SendSynchronousRequest(string url, int timer, out NSError error, string postData = "", bool useUtrlSession = true) {
            NSData returnValue = null;
            error = null;

            if (String.IsNullOrEmpty(url))
            {
                return returnValue;
            }

            try
            {
                using (var pool = new NSAutoreleasePool())
                {
                    NSMutableUrlRequest request = new NSMutableUrlRequest();
                    try
                    {
                        // Work around for ATS need to mass pass in and absolutlu url
                        string requestUrl = (useUtrlSession) ? url.CheckDomain().TrimStart() : url;

                        // GET
                        request.HttpMethod = Parameters.httpMethodGet;

                        try
                        {
                            request.Url = new NSUrl(requestUrl);
                            // A non-empty `postData` turns the GET into a POST with a JSON content
                            // type. This is how `GetString` sends its `jsonParam`.
                            if (postData.IsNotEmpty())
                            {
                                request.Body = NSData.FromString(postData);
                                request[Entities.BUNDLE_CONTENT_TYPE] = Entities.HTTP_CONTENT_TYPE_JSON;
                                request.HttpMethod = Parameters.httpMethodPost;
                            }
                        }
                        catch
                        {
                            // If building the URL with the `NSUrl` constructor throws,
                            // `NSUrl.FromString` is tried instead. This fallback runs only when
                            // the constructor itself threw. An exception while setting the POST
                            // body also lands here.
                            request.Url = NSUrl.FromString(requestUrl);
                        }
                        // `TimeoutInterval` is in seconds, so a `timer` of 30 allows 30 seconds.
                        request.TimeoutInterval = timer;

                        NSUrlResponse response;
                        returnValue = NSUrlConnection.SendSynchronousRequest(
                            request,
                            out response,
                            out error);

                        // A transport success with an HTTP status other than 200 is turned into an
                        // error. The body text becomes the error domain and the code is the status
                        // negated, so 404 gives code -404 and 500 gives -500. A 200 response keeps
                        // `error` null.
                        if (error == null && response != null)
                        {
                            String responseValue = (returnValue != null) ? returnValue.ToString() : "";
                            NSHttpUrlResponse httpResponse = response as NSHttpUrlResponse;
                            if (httpResponse != null && httpResponse.StatusCode != 200)
                            {
                                error = new NSError(
                                    new NSString(responseValue),
                                    (-1) * httpResponse.StatusCode);
                            }
                        }
                    }
                    catch (ThreadAbortException) { }
                    catch (Exception exc)
                    {
                        // Exceptions are logged under the network debug category and not rethrown.
                        // `returnValue` keeps whatever was assigned before the throw.
                        Log.Warning(exc.ToString(), Entities.DEBUG_NETWORK);
                    }
                    finally
                    {
                        // The request is disposed in `finally`, so it is released on success, on a
                        // logged exception and on a thread abort alike.
                        if (request != null)
                        {
                            request.Dispose();
                        }
                    }
                }
            }
            catch (ThreadAbortException) { }
            catch (Exception exc)
            {
                Log.Warning(exc.ToString(), Entities.DEBUG_NETWORK);
            }

            return returnValue;
        }

        /// <summary>
        /// Public GET variant that also hands back the raw `NSUrlResponse`, so callers can inspect
        /// headers or status. Unlike the private overload it does not apply `CheckDomain` and
        /// cannot POST. It maps a non-200 status to a negative error code in the same way.
        /// </summary>
        public NSData SendSynchronousRequest(string url, int timer, out NSError error, out NSUrlResponse response)
        {
            NSData returnValue = null;
            error = null;
            response = null;

            if (String.IsNullOrEmpty(url))
            {
                return returnValue;
            }

            try
            {
                using (var pool = new NSAutoreleasePool())
                {
                    NSMutableUrlRequest request = new NSMutableUrlRequest();
                    try
                    {
                        // The URL is used verbatim. Callers must pass a complete, already-prepared
                        // address.
                        request.Url = new NSUrl(url);

                        // GET
                        request.HttpMethod = Parameters.httpMethodGet;
                        request.TimeoutInterval = timer;

                        returnValue = NSUrlConnection.SendSynchronousRequest(
                            request,
                            out response,
                            out error);

                        if (error == null && response != null)
                        {
                            String responseValue = (returnValue != null) ? returnValue.ToString() : "";
                            NSHttpUrlResponse httpResponse = response as NSHttpUrlResponse;
                            if (httpResponse != null && httpResponse.StatusCode != 200)
                            {
                                error = new NSError(
                                    new NSString(responseValue),
                                    (-1) * httpResponse.StatusCode);
                            }
                        }
                    }
                    catch (ThreadAbortException) { }
                    catch (Exception exc)
                    {
                        // Failures here are written only to the console, not to `Log`, and are
                        // then swallowed.
                        System.Console.WriteLine("ツバかかり:" + exc.ToString());
                    }
                    finally
                    {
                        if (request != null)
                        {
                            request.Dispose();
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                System.Console.WriteLine("ツバかかり:{0}", exc.ToString());
            }

            return returnValue;
        }


        /// <summary>
        /// Convenience GET with a fixed 30-second timeout that returns the body, or null on any
        /// error. With `appendBasicParam` true (the default), the common query parameters and token
        /// are added first.
        /// </summary>
        public NSData SendSynchronousRequest(string url, bool appendBasicParam = true)
        {
            NSError error = null;
            NSData returnValue = null;

            if (appendBasicParam)
            {
                url = AppendBasicInfoToUrl(url);
            }

            // This resolves to the private overload with its defaults: no post body, and
            // `CheckDomain` applied.
            returnValue = SendSynchronousRequest(url, 30, out error);

            // Both transport failures and non-200 statuses discard the data. The caller only sees
            // null, and the code and description go to the information log.
            if (error != null)
            {
                Log.Information(String.Format("[NSURLError]{0}:{1}", error.Code, error.LocalizedDescription));
                returnValue = null;
            }

            return returnValue;
        }

        /// <summary>
        /// 送信同期方法
        /// </summary>
        SendSynchronousRequestResult SendSync(
            NSMutableUrlRequest request,
                       int timer,
                       bool useUrlSession)
        {
            // Sends an already-built request and bundles data, error and response into one result.
            // When `useUrlSession` is true it uses `NSUrlSession`; otherwise it uses
            // `NSUrlConnection`. In both cases it updates the shared reachability flag and
            // converts a non-200 status into a negative error code.
            SendSynchronousRequestResult result = new SendSynchronousRequestResult();
            try
            {
                using (var pool = new NSAutoreleasePool())
                {
                    try
                    {
                        // Using UrlSession when use is io 12
                        if (useUrlSession)
                        {
                            // A new session is created per call with a delegate that collects the
                            // data, error and response for this one task.
                            NSUrlSessionConfiguration config = NSUrlSessionConfiguration.DefaultSessionConfiguration;
                            MyUrlSessionDelegate del = new MyUrlSessionDelegate(timer);
                            NSUrlSession ns = NSUrlSession.FromConfiguration(config, del, null);
                            var datatask = ns.CreateDataTask(request);
                            datatask.Resume();
                            // `WaitOne` blocks the calling thread until the delegate signals.
                            // Results are copied only after that, so they are complete when read.
                            // The `timer` passed to the delegate governs how long it waits.
                            del.WaitOne();
                            result.Data = del.Data;
                            result.Error = del.Error;
                            result.Response = del.Response;
                            // Lets the finished task complete and then invalidates the session.
                            // Without this, each call would leave a session holding its delegate.
                            ns.FinishTasksAndInvalidate();
                        }
                        else
                        {
                            NSUrlResponse response;
                            NSError error;
                            // The older synchronous API fills the response and error through `out`
                            // parameters; they are copied into the result so both paths return the
                            // same shape.
                            result.Data = NSUrlConnection.SendSynchronousRequest(
                                request,
                                out response,
                                out error);
                            result.Error = error;
                            result.Response = response;
                        }


                        // Reachability is updated from the transport error before the HTTP status
                        // check. A 404 or 500 response therefore still marks the network as
                        // connected.
                        makeErrorTipWhenError(result.Error);

                        // Check Http Code
                        if (result.Error == null && result.Response != null)
                        {
                            String responseValue = (result.Data != null) ? result.ToString() : "";
                            NSHttpUrlResponse httpResponse = result.Response as NSHttpUrlResponse;
                            if (httpResponse != null && httpResponse.StatusCode != 200)
                            {
                                result.Error = new NSError(
                                    new NSString(responseValue),
                                    (-1) * httpResponse.StatusCode);
                            }
                        }
                    }
                    catch (ThreadAbortException) { }
                    catch (Exception exc)
                    {
                        Log.Warning(exc.ToString(), Entities.DEBUG_NETWORK);
                    }
                    finally
                    {
                        if (request != null)
                        {
                            // The request passed in by the caller is disposed here, so the caller
                            // must not use it after this method returns.
                            request.Dispose();
                        }
                    }
                }
            }
            catch (ThreadAbortException) { }
            catch (Exception exc)
            {
                Log.Warning(exc.ToString(), Entities.DEBUG_NETWORK);
            }

            return result;
        }

        /// <summary>
        /// Builds and sends a GET, or a JSON POST when `postData` is non-empty, and returns data,
        /// error and response together. `useUtrlSession` controls only whether basic parameters and
        /// the token are appended. `downloadFile` chooses between the `NSUrlSession` and
        /// `NSUrlConnection` transports.
        /// </summary>
        SendSynchronousRequestResult SendSyndwonloadFileForduest(
                      string url, 
                      int timer = 30, 
                      string postData = "",
                      bool useUtrlSession = true,
                      Boolean downloadFile = false)
        {
            SendSynchronousRequestResult result = new SendSynchronousRequestResult();

            if (String.IsNullOrEmpty(url))
            {
                return result;
            }

            try
            {
                using (var pool = new NSAutoreleasePool())
                {
                    NSMutableUrlRequest request = new NSMutableUrlRequest();
                    try
                    {
                        request.HttpMethod = Parameters.httpMethodGet;

                        // Work around for ATS need to mass pass in and absolutlu url
                        var tmp_url = NSUrl.FromString((useUtrlSession ? AppendBasicInfoToUrl(url) : url).CheckDomain());
                        // `CheckDomain` is applied whichever branch supplied the URL. If
                        // `NSUrl.FromString` cannot parse the string, the URL set here is null and
                        // the send fails with an error or exception.
                        request.Url= tmp_url;
                        // The JSON content type and the POST method are set only together with a
                        // body. An empty `postData` leaves a plain GET.
                        if (!string.IsNullOrEmpty(postData))
                        {
                            request.Body = NSData.FromString(postData);
                            request[Entities.BUNDLE_CONTENT_TYPE] = Entities.HTTP_CONTENT_TYPE_JSON;
                            request.HttpMethod = Parameters.httpMethodPost;
                        }
                        request.TimeoutInterval = timer;

                        // Using UrlSession when use is io 12
                        if (downloadFile)
                        {
                            // Same session-and-wait pattern as `SendSync`: the thread blocks on
                            // the delegate until the task finishes, then the session is
                            // invalidated.
                            NSUrlSessionConfiguration config = NSUrlSessionConfiguration.DefaultSessionConfiguration;
                            MyUrlSessionDelegate del = new MyUrlSessionDelegate(timer);
                        
                            NSUrlSession ns = NSUrlSession.FromConfiguration(config, del, null);
                            var datatask = ns.CreateDataTask(request);
                            datatask.Resume();
                            del.WaitOne();
                            result.Data = del.Data;
                            result.Error = del.Error;
                            result.Response = del.Response;
                            ns.FinishTasksAndInvalidate();
                        }
                        else
                        {
                            NSUrlResponse response;
                            NSError error;
                            result.Data = NSUrlConnection.SendSynchronousRequest(
                                request,
                                out response,
                                out error);
                            result.Error = error;
                            result.Response = response;
                        }


                        // Runs before the status check, so only the transport error affects the
                        // connectivity flag.
                        makeErrorTipWhenError(result.Error);

                        // Check Http Code
                        if (result.Error == null && result.Response != null)
                        {
                            String responseValue = (result.Data != null) ? result.ToString() : "";
                            NSHttpUrlResponse httpResponse = result.Response as NSHttpUrlResponse;
                            if (httpResponse != null && httpResponse.StatusCode != 200)
                            {
                                result.Error = new NSError(
                                    new NSString(responseValue),
                                    (-1) * httpResponse.StatusCode);
                            }
                        }
                    }
                    catch (ThreadAbortException) { }
                    catch (Exception exc)
                    {
                        Log.Warning(exc.ToString(), Entities.DEBUG_NETWORK);
                    }
                    finally
                    {
                        if (request != null)
                        {
                            request.Dispose();
                        }
                    }
                }
            }
            catch (ThreadAbortException) { }
            catch (Exception exc)
            {
                Log.Warning(exc.ToString(), Entities.DEBUG_NETWORK);
            }

            return result;
        }
        /// <summary>
        /// Keeps `SCNetworkReachability.Shares.NetworkIsConnected` in step with request outcomes. A
        /// null error marks the network connected. Code -1009 marks it disconnected. Any other
        /// error leaves the flag as it was.
        /// </summary>
        void makeErrorTipWhenError(NSError error) {
            if (error != null)
            {
                int code = (int)error.Code;
                switch (code)
                {
                    // -1009 is `NSURLErrorNotConnectedToInternet`, the platform's code for an
                    // offline device.
                    case -1009:
                        SCNetworkReachability.Shares.NetworkIsConnected = false;
                        break;
                }
            }
            else {
                SCNetworkReachability.Shares.NetworkIsConnected = true;
            }
        }

        /// <summary>
        /// Uploads one file as a multipart form-data POST with a 20-second timeout and the cache
        /// bypassed. It returns `KEY_SUCCESS` on HTTP 200, the status code as text for other HTTP
        /// statuses, the body text when the response is not HTTP, and an empty string on a
        /// transport error or exception. `fromModule` gets a suffix and is used as the log tag.
        /// </summary>
        public String PostToJira(String url, String zipFile, string fromModule)
        {
            String returnValue = "";
            fromModule = fromModule + ".PostToJira";
            try
            {
                using (var pool = new NSAutoreleasePool())
                {
                    // `ReloadIgnoringCacheData` forces a network fetch, so a cached reply can
                    // never stand in for the upload.
                    NSMutableUrlRequest request = new NSMutableUrlRequest(
                        NSUrl.FromString(url.CheckDomain()),
                                         NSUrlRequestCachePolicy.ReloadIgnoringCacheData,
                                         20)
                    {
                        HttpMethod = Parameters.httpMethodPost,
                        TimeoutInterval = 20
                    };

                    // A new boundary is generated for each request. The same value must appear in
                    // the Content-Type header and in every part separator of the body.
                    String boundary = Common.RandomBoundary();

                    // Set HTTP Header
                    request[Entities.BUNDLE_CONTENT_TYPE] = Entities.HTTP_CONTENT_TYPE_FORM_DATA;
                    // This second assignment replaces the one above, so the header carries the
                    // form-data type followed by the boundary.
                    request[Entities.BUNDLE_CONTENT_TYPE] = Entities.HTTP_CONTENT_TYPE_FORM_DATA + boundary;
                    request["X-Atlassian-Token"] = "no-check";
                    request["<JIRA_AUTH_HEADER>"] = "<JIRA_AUTH_VALUE>";

                    // Set Body
                    NameValueCollection formData = new NameValueCollection();
                    // An empty form collection is passed, so the body holds only the file part. If
                    // the file cannot be read, `GetPostDataFromFile` returns null and the next
                    // line throws into the catch.
                    request.Body = GetPostDataFromFile(zipFile, formData, boundary);
                    // Content-Length is the exact byte count of the assembled body, file bytes
                    // included.
                    request[Entities.BUNDLE_CONTENT_LENGTH] = request.Body.Length.ToString();

                    NSUrlResponse response = new NSUrlResponse();
                    NSError error = new NSError(new NSString(fromModule), 0, new NSDictionary());
                    // The `NSError` built above is replaced by this call's `out` value. A
                    // successful send leaves `error` null.
                    NSData data = NSUrlConnection.SendSynchronousRequest(request, out response, out error);

                    if (error != null)
                    {
                        Log.Warning(error.ToString(), fromModule);
                    }
                    else
                    {
                        // The body text is kept only as a fallback. For any HTTP response it is
                        // overwritten by the status check below.
                        if (data != null && data.Length > 0)
                        {
                            returnValue = data.ToString();
                        }

                        if (response != null)
                        {
                            NSHttpUrlResponse httpResponse = response as NSHttpUrlResponse;
                            if (httpResponse != null)
                            {
                                long code = (long)httpResponse.StatusCode;
                                // For example, a 200 reply yields `KEY_SUCCESS`, and a 403 reply
                                // yields "403".
                                if (code == 200)
                                {
                                    returnValue = Entities.KEY_SUCCESS;
                                }
                                else
                                {
                                    returnValue = httpResponse.StatusCode.ToString();
                                }
                            }
                        }
                    }

                    // clean
                    if (response != null)
                    {
                        // Response and request are disposed here only on the normal path. An
                        // exception thrown earlier skips these lines.
                        response.Dispose();
                    }

                    if (request != null)
                    {
                        request.Dispose();
                    }
                }
            }
            catch (ThreadAbortException) { }
            catch (Exception exc)
            {
                Log.Warning(exc, fromModule);
            }

            return returnValue;
        }

        /// <summary>
        /// Appends `key=value` to the URL and writes the result back through `ref`, also returning
        /// it. It uses "?" when the URL has no query yet and "&amp;" otherwise: "a" becomes
        /// "a?k=v", while "a?x=1" becomes "a?x=1&amp;k=v". The key and value are inserted without
        /// encoding.
        /// </summary>
        public String UrlAddParams(ref String strUrl, String strKey, String strValue)
        {
            String returnValue = "{0}?{1}={2}";
            if (strUrl.Contains("?"))
            {
                returnValue = "{0}&{1}={2}";
            }
            strUrl = String.Format(returnValue, strUrl, strKey, strValue);
            return strUrl;
        }

        /// <summary>
        /// POSTs a string as UTF-8 JSON with a 30-second timeout, after `CheckDomain`. It returns
        /// the response body as text, or an empty string on a transport error, an empty body or an
        /// exception. The HTTP status is not examined, so an error page's body is returned like any
        /// other.
        /// </summary>
        public String PostStringForJson(String url, String postDataString, string fromModule)
        {
            String returnValue = "";
            fromModule = fromModule + ".PostStringForJson";
            try
            {
                using (var pool = new NSAutoreleasePool())
                {
                    NSMutableUrlRequest request = new NSMutableUrlRequest(
                        NSUrl.FromString(url.CheckDomain()),
                                         NSUrlRequestCachePolicy.ReloadIgnoringCacheData,
                                         30) {
                        HttpMethod = Parameters.httpMethodPost,
                        TimeoutInterval = 30,
                        Body = NSData.FromArray(System.Text.Encoding.UTF8.GetBytes(postDataString))
                    };
                    // Content-Length must count UTF-8 bytes, not characters. "é" is one character
                    // but two bytes.
                    request[Entities.BUNDLE_CONTENT_LENGTH] = Encoding.UTF8.GetByteCount(postDataString).ToString();


                    request[Entities.BUNDLE_CONTENT_TYPE] = Entities.HTTP_CONTENT_TYPE_JSON;

                    // Post
                    NSUrlResponse response = new NSUrlResponse();
                    NSError error = new NSError(new NSString(fromModule), 0, new NSDictionary());
                    NSData data = NSUrlConnection.SendSynchronousRequest(request, out response, out error);

                    if (error != null)
                    {
                        Log.Warning(error.ToString(), fromModule);
                    }
                    else if (data != null && data.Length > 0)
                    {
                        returnValue = data.ToString();
                    }

                    // clean
                    if (response != null)
                    {
                        response.Dispose();
                    }

                    if (request != null)
                    {
                        request.Dispose();
                    }
                }
            }
            catch (ThreadAbortException) { }
            catch (Exception exc)
            {
                Log.Warning(exc, fromModule);
            }

            return returnValue;
        }


        /// <summary>
        /// POSTs a UTF-8 string to the URL exactly as given, with no `CheckDomain`, no basic
        /// parameters and no content type. It returns the body text, or an empty string when an
        /// error occurred or the body was empty.
        /// </summary>
        public string PostStringForGA(String url, String postDataString)
        {
            String returnValue = "";
            try
            {
                using (var pool = new NSAutoreleasePool())
                {
                    // `NSUrl.FromString` returns null for a string it cannot parse. The send then
                    // reports an error, which leaves the result empty.
                    NSMutableUrlRequest request = new NSMutableUrlRequest(
                        NSUrl.FromString(url),
                        NSUrlRequestCachePolicy.ReloadIgnoringCacheData,
                        30)
                    {
                        HttpMethod = Parameters.httpMethodPost,
                        TimeoutInterval = 30,
                        Body = NSData.FromArray(System.Text.Encoding.UTF8.GetBytes(postDataString))
                    };
                    request[Entities.BUNDLE_CONTENT_LENGTH] = Encoding.UTF8.GetByteCount(postDataString).ToString();

                    // Post
                    NSUrlResponse response = new NSUrlResponse();
                    NSError error = new NSError(new NSString("ddd"), 0, new NSDictionary());

                    // Goes through the `NSUrlSession` path, so this call updates reachability and
                    // maps a non-200 status to an error, which empties the result. `SendSync`
                    // disposes the request itself.
                    SendSynchronousRequestResult kkk = SendSync(request, 30, true);

                    if (kkk.Error != null)
                    {
                        Log.Warning(kkk.Error.ToString(), "ddd");
                    }
                    else if (kkk.Data != null && kkk.Data.Length > 0)
                    {
                        returnValue = kkk.Data.ToString();
                    }

                    // clean
                    if (response != null)
                    {
                        response.Dispose();
                    }

                    if (request != null)
                    {
                        request.Dispose();
                    }
                }
            }
            catch (ThreadAbortException) { }
            catch (Exception exc)
            {
                Log.Warning(exc, "ddd");
            }

            return returnValue;
        }

        #endregion Public Method

        #region Private Method

        /// <summary>
        /// GET form of `PostResonseStream`. A null post body keeps the method as GET.
        /// </summary>
        MemoryStream DownloadResponseStream(String url, int timeout)
        {
            return PostResonseStream(url, timeout, null);
        }

        /// <summary>
        /// Fetches the URL through `HttpWebRequest` and returns the body in a `MemoryStream`,
        /// decompressed by `FilterForGzip` when a Content-Encoding header is present. It returns
        /// null if anything throws, because every exception is swallowed. The returned stream's
        /// position is not reset, so readers must rewind it.
        /// </summary>
        MemoryStream PostResonseStream(String url, int timeout, Byte[] postData)
        {
            MemoryStream returnMemoryStream = null;

            HttpWebRequest httpRequest = null;
            HttpWebResponse response = null;

            try
            {
                // Basic parameters and the token are added here, so callers pass a bare URL.
                String basicUrl = AppendBasicInfoToUrl(url);
                httpRequest = WebRequest.Create(basicUrl) as HttpWebRequest;
                // `HttpWebRequest.Timeout` is in milliseconds, so a timeout of 30 seconds becomes
                // 30000.
                httpRequest.Timeout = timeout * 1000;
                httpRequest.AllowAutoRedirect = true;
                httpRequest.Method = Parameters.httpMethodGet;
                // A non-empty body switches to a JSON POST. Content-Length is set before the
                // request stream is opened, as `HttpWebRequest` requires.
                if (postData != null && postData.Length > 0)
                {
                    httpRequest.Method = Parameters.httpMethodPost;
                    httpRequest.ContentLength = postData.Length;
                    httpRequest.ContentType = Entities.HTTP_CONTENT_TYPE_JSON;
                    Stream myRequestStream = httpRequest.GetRequestStream();
                    myRequestStream.Write(postData, 0, postData.Length);
                    myRequestStream.Close();
                }
                response = httpRequest.GetResponse() as HttpWebResponse;

                MemoryStream data = new MemoryStream();


                // The body is read only when the server declared a positive length or any content
                // type. Otherwise the stream stays empty.
                if (response.ContentLength > 0 || !String.IsNullOrEmpty(response.ContentType))
                {
                    using (Stream stream = response.GetResponseStream())
                    {
                        // Copies the body in 4 KB chunks until `Read` returns 0, which marks the
                        // end of the stream.
                        Byte[] buffer = new Byte[4096];
                        Int32 readBytes = stream.Read(buffer, 0, buffer.Length);
                        while (readBytes > 0)
                        {
                            data.Write(buffer, 0, readBytes);
                            readBytes = stream.Read(buffer, 0, (Int32)buffer.Length);
                        }
                    }
                }

                // When the body was decompressed, a new stream is returned and the raw one is
                // closed. When it was not, the same stream is returned and must stay open.
                returnMemoryStream = FilterForGzip(data, response);

                if (data != returnMemoryStream)
                {
                    data.Close();
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                // The response is closed on every path, which releases the connection even when
                // reading failed.
                if (response != null)
                {
                    response.Close();
                }
            }

            return returnMemoryStream;
        }

        /// <summary>
        /// Decompresses the stream as gzip when the response has a Content-Encoding header of any
        /// value. Without one it returns the input unchanged. If decompression throws, for example
        /// on bytes that are not gzip, it falls back to the original stream.
        /// </summary>
        MemoryStream FilterForGzip(MemoryStream ms, WebResponse wp)
        {
            MemoryStream returnValue = null;

            try
            {
                Boolean isZip = false;
                // The header scan compares names case-insensitively by lowercasing each one, so
                // "Content-Encoding" and "content-encoding" both match.
                foreach (var header in wp.Headers)
                {
                    if (((String)header).ToLower() == "content-encoding")
                    {
                        isZip = true;
                        break;
                    }
                }
                if (!isZip)
                {
                    returnValue = ms;
                    return returnValue;
                }

                // The stream was left at its end after writing, so it is rewound to the start
                // before the gzip reader consumes it.
                ms.Seek(0, SeekOrigin.Begin);
                // The decompressed bytes are copied in 5 KB chunks into a new stream, which
                // becomes the return value.
                GZipStream gZip = new GZipStream(ms, CompressionMode.Decompress);
                const Int32 bufSize = 5 * 1024; //5KB
                Byte[] arrayByte = new Byte[bufSize];
                Int32 intRes = 0;
                intRes = gZip.Read(arrayByte, 0, arrayByte.Length);

                returnValue = new MemoryStream();
                while (intRes > 0)
                {
                    returnValue.Write(arrayByte, 0, intRes);
                    intRes = gZip.Read(arrayByte, 0, arrayByte.Length);
                }
            }
            catch
            {
                // On failure, the partly filled output stream is discarded and the caller receives
                // the original bytes.
                returnValue = ms;
                return returnValue;
            }

            return returnValue;
        }

        #endregion Private Method

        /// <summary>
        /// Downloads the URL with a GET and wraps the bytes in `NSData`. It returns null when the
        /// download failed or threw.
        /// </summary>
        public NSData GetImageDataFromUrl(String url, int timeout)
        {
            NSData returnValue = null;
            try
            {
                MemoryStream stream = DownloadResponseStream(url, timeout);
                if (stream != null)
                {
                    // The stream comes back positioned at its end, so it is rewound; otherwise
                    // `NSData.FromStream` would read nothing.
                    stream.Position = 0;
                    returnValue = NSData.FromStream(stream);
                    stream.Close();
                    stream.Dispose();
                }

            }
            catch (Exception exc)
            {
                Log.Warning(exc, "void WebHelper.GetImage()");
            }
            return returnValue;
        }

        /// <summary>
        /// Requests a configuration value by key. The key and the current user's account ID, device
        /// ID and country are packed into compact JSON, encrypted, and sent as the `encodelog`
        /// query parameter. The result comes from `GetString`, so it gets the timestamp, basic
        /// parameters, token and one retry on a token failure.
        /// </summary>
        public ExecuteResult GetCommonConfig(string key)
        {
            var airSocketInstance = AirSocket.Shares;

            JObject jsonObject = new JObject();
            jsonObject.Add(Entities.JSON_KEY, key);
            // With no signed-in user, all three fields are sent as empty strings rather than
            // omitted.
            jsonObject.Add(Entities.JSON_ACCOUNT_ID, airSocketInstance.User?.AccountId ?? "");
            jsonObject.Add(Entities.JSON_DEVICE_ID, airSocketInstance.User?.DeviceID ?? "");
            jsonObject.Add(Entities.JSON_COUNTRY, airSocketInstance.User?.Country ?? "");

            // `Formatting.None` gives single-line JSON, which is what gets encrypted.
            String strParams = AirHelper.GetEncryptString(jsonObject.ToString(Newtonsoft.Json.Formatting.None), AirCommon.Get_New_Key);
            String url = String.Format("{0}?encodelog={1}",
                                 AirSetting.UrlGetCommonConfig,
                                 strParams);

            // The encrypted string is inserted into the query without URL encoding.
            return Shares.GetString(url);
        }

        /// <summary>
        /// Web上のテキスト情報（特にHTMLコード）取得
        /// </summary>
		public ExecuteResult GetString(String url)
		{
            // Default text fetch: 20-second timeout, timestamp added, token added, one retry after
            // a token refresh.
            return GetString(url, 20, "");
        }

        /// <summary>
        ///  Web上のテキスト情報（特にHTMLコード）取得
        /// </summary>
        public ExecuteResult GetStringWithoutTry(String url)
        {
            // Same as the default fetch but with `tryCount` 0, so a token-expired reply is
            // returned as is, without refreshing and resending.
            return GetString(url, 20, true, "", 0, true, false, false, true);
        }

        public ExecuteResult GetString(string url, int timeout, string jsonParam = "")
        {
            // GET, or JSON POST when `jsonParam` is non-empty, with one retry after a token
            // refresh.
            return GetString(url, timeout, true, jsonParam, 1, true, false, false, true);
        }
        public ExecuteResult GetStringWithoutJtoken(string url, int timeout, string jsonParam = "")
        {
            // Sends without the token and with no retry. Timestamp and basic parameters are still
            // added.
            return GetString(url, timeout, true, jsonParam, 0, false, false, false, true);
        }

        /// <summary>
        /// セッション付与したテキスト情報取得
        /// </summary>
		public ExecuteResult GetString(string url, string session, int timeout, Boolean addJtoken = true)
		{
			// Appends the session ID as a query parameter, choosing "&" or "?" depending on
			// whether the URL already has a query, then fetches with one retry.
			if (url.Contains("?"))
			{
				url = String.Format("{0}&{1}={2}", url, Entities.URL_PARAM_KEY_SESSION, session);
			}
			else
			{
				url = String.Format("{0}?{1}={2}", url, Entities.URL_PARAM_KEY_SESSION, session);
			}

			// `addJtoken` is passed through, so a session request can still carry the token unless
			// the caller turns it off.
			return GetString(url, timeout, true, "", 1, addJtoken, false, false, true);
		}

		/// <summary>
		/// セッション付与したテキスト情報取得
		/// </summary>
		public	ExecuteResult GetString(String url, String session)
		{
			// Session variant with the 20-second default; it delegates to `GetString(url)`.
			if (url.Contains("?"))
			{
				url = String.Format("{0}&{1}={2}", url, Entities.URL_PARAM_KEY_SESSION, session);
			}
			else
			{
				url = String.Format("{0}?{1}={2}", url, Entities.URL_PARAM_KEY_SESSION, session);
			}

			return GetString(url);
		}

        public ExecuteResult GetStringWithoutTry(String url, String session)
        {
            // Session variant with no retry after token failure.
            if (url.Contains("?"))
            {
                url = String.Format("{0}&{1}={2}", url, Entities.URL_PARAM_KEY_SESSION, session);
            }
            else
            {
                url = String.Format("{0}?{1}={2}", url, Entities.URL_PARAM_KEY_SESSION, session);
            }

            return GetString(url, 20, true, "", 0, true, false, false, true);
        }

        /// <summary>
        /// Web上のテキスト情報（特にHTMLコード）取得
        /// </summary>
        public ExecuteResult GetString(
            String url,
            int timeout,
            Boolean addTimeStamp,
            String jsonParam = "",
            int tryCount = 1,
            Boolean addJtoken = true,
            Boolean allowServicesTip = false,
            Boolean returnNSData = false,
            Boolean checkDomains = true)
        {
            // Central text fetch. `Code` stays 0 on failure, becomes 1 when data arrives, and is
            // replaced by the server's success code when the body looks like JSON. `ErrorCode`
            // holds a negative HTTP status or transport code, or -1 for an exception. `Value`
            // holds the body text, or the raw `NSData` when `returnNSData` is true. Retries use
            // the original `url`, so each retry gets a fresh timestamp and the refreshed token.
            ExecuteResult returnValue = new ExecuteResult()
            {
                Code = 0,
                Message = "",
                Value = "",
            };

            try
            {
                var nurl = url;
                if (addTimeStamp)
                {
                    // A millisecond Unix timestamp makes each URL unique, which keeps caches from
                    // serving a stale reply.
                    string sCurrentUnixMilliseconds = DateTimeHelper.CurrentUnixMilliseconds.ToString();
                    if (nurl.Contains("?"))
                    {
                        nurl = String.Format("{0}&{1}={2}", nurl, Entities.HTTP_HEADER_KEY_UNIXTIME, sCurrentUnixMilliseconds);
                    }
                    else
                    {
                        nurl = String.Format("{0}?{1}={2}", nurl, Entities.HTTP_HEADER_KEY_UNIXTIME, sCurrentUnixMilliseconds);
                    }
                }

                // Adds basic parameters, and the token when `addJtoken` is true, after the
                // timestamp.
                nurl = AppendBasicInfoToUrl(nurl, addJtoken);

                NSError webHelperNSError = null;
                // A non-empty `jsonParam` makes this a POST. `checkDomains` decides whether
                // `CheckDomain` is applied.
                NSData data = SendSynchronousRequest(nurl, timeout, out webHelperNSError, jsonParam, checkDomains);

                if (webHelperNSError != null)
                {
                    // An HTTP 404 arrives here as `ErrorCode` -404, and the `NSError` text becomes
                    // the message.
                    returnValue.ErrorCode = (int)webHelperNSError.Code;
                    returnValue.Message = webHelperNSError.ToString();
                }
                else if (data != null)
                {
                    returnValue.Code = 1;

                    // Raw-data mode skips text decoding and JSON handling, so `Code` stays 1
                    // whatever the body says.
                    if (returnNSData)
                    {
                        returnValue.Value = data;
                    }
                    else
                    {
                        // The body is decoded as UTF-8 and stored as `Value` before any JSON
                        // check, so even a non-JSON reply is returned as text.
                        NSString dataStr = new NSString(data, NSStringEncoding.UTF8);
                        string sResult = (string)dataStr;

                        returnValue.Value = sResult;

                        // Only a body containing the `KEY_OK` marker is parsed as JSON. Plain
                        // pages are left with `Code` 1.
                        if (sResult.Contains(Entities.KEY_OK)) // Filter invalid data, now return not json format
                        {
                            SeldeVia.JsonObject jsonResult = SeldeVia.JsonParser.ParseString(sResult);
                            if (jsonResult != null)
                            {
                                // The server's success field overrides `Code`. A JSON reply
                                // therefore reports the server's own result code instead of 1.
                                returnValue.Code = jsonResult.GetInt(Entities.KEY_SUCCESS);
                                returnValue.JsonObject = jsonResult;
                                switch (returnValue.Code)
                                {
                                    // 40001 and 40002 trigger a token refresh. With `tryCount` 1,
                                    // a first reply of 40001 refreshes the token and calls again
                                    // with 0. If that call also gets 40001, it returns its result
                                    // without retrying again.
                                    case 40001:
                                    case 40002:
                                        if (tryCount > 0
                                            && AirSocket.Shares.RefreshJToken(false))
                                        {
                                            // The retry omits `checkDomains`, so it uses the
                                            // default true even if the first call passed false.
                                            returnValue = GetString(url, timeout, addTimeStamp, jsonParam, tryCount - 1, addJtoken, allowServicesTip, returnNSData);
                                        }
                                        break;
                                    // -99999 posts an event carrying the parsed JSON on the shared
                                    // event bus, but only when the caller set `allowServicesTip`.
                                    // The result is returned either way.
                                    case -99999:
                                        if (allowServicesTip)
                                        {
                                            WebHelperEventArgs args = new WebHelperEventArgs();
                                            args.JsonObject = jsonResult;
                                            EventBus.Shares.Post(args);
                                        }
                                        break;
                                    // For a success field of 0, the specific code and error
                                    // message are taken from the body when those keys exist.
                                    case 0:
                                        if (jsonResult.ContainsKey(Entities.KEY_SUCCESS_CODE))
                                        {
                                            returnValue.Code = jsonResult.GetInt(Entities.KEY_SUCCESS_CODE);
                                        }
                                        if (jsonResult.ContainsKey(Entities.KEY_ERROR))
                                        {
                                            returnValue.Message = jsonResult.GetString(Entities.KEY_ERROR);
                                        }
                                        break;
                                }
                            }
                        }
                    }
                }
            }
            catch (ThreadAbortException) { }
            catch (Exception exc)
            {
                // Any exception is reported as `ErrorCode` -1 with the exception text, and `Code`
                // keeps the value it had reached.
                returnValue.ErrorCode = -1;
                returnValue.Message = exc.ToString();
                Log.Warning(exc, "WebHelper.GetString");
            }

            return returnValue;
        }

        /// <summary>
        /// Adds the common query parameters and the token. When the URL has no "?", all five
        /// parameters are appended in one go, starting with "?". Otherwise each parameter is
        /// appended with "&amp;" only if its key text does not already appear anywhere in the URL.
        /// The token is appended whenever requested and allowed, with no check for an existing one.
        /// </summary>
        public String AppendBasicInfoToUrl(String url, Boolean addJtoken = true, Boolean addBasicUrl = true)
        {
            if (addBasicUrl)
            {
                // Add Basic Info
                if (!url.Contains("?"))
                {
                    // Only the channel ID is URL-encoded. Version, device type and language values
                    // are inserted as they are.
                    url = String.Format("{0}?{1}={2}&{3}={4}&{5}={6}&{7}={8}&{9}={10}",
                        url,
                        Entities.URL_PARAM_KEY_SOFT_VERSION, Common.GetSoftVersion(),
                        Entities.URL_PARAM_KEY_DEVICE_TYPE, AirHelper.Device_Type,
                        Entities.URL_PARAM_KEY_CHANNEL_ID, UrlEncode(Common.GetChannelID()),
                        Entities.URL_PARAM_KEY_LANGUAGE, AirConfig.Shares.FilterLanguageName,
                        Entities.KEY_VERSION_NUMBER, Common.GetVersionNumber()
                        );
                }
                else
                {
                    // The `Contains` test matches the key text anywhere in the URL, including
                    // inside another parameter's value.
                    if (!url.Contains(Entities.URL_PARAM_KEY_SOFT_VERSION))
                    {
                        url = String.Format("{0}&{1}={2}",
                                            url,
                                            Entities.URL_PARAM_KEY_SOFT_VERSION, Common.GetSoftVersion());
                    }
                    if (!url.Contains(Entities.URL_PARAM_KEY_DEVICE_TYPE))
                    {
                        url = String.Format("{0}&{1}={2}",
                                            url,
                                            Entities.URL_PARAM_KEY_DEVICE_TYPE, AirHelper.Device_Type);
                    }
                    if (!url.Contains(Entities.URL_PARAM_KEY_CHANNEL_ID))
                    {
                        url = String.Format("{0}&{1}={2}",
                                            url,
                                            Entities.URL_PARAM_KEY_CHANNEL_ID, UrlEncode(Common.GetChannelID()));
                    }
                    if (!url.Contains(Entities.URL_PARAM_KEY_LANGUAGE))
                    {
                        url = String.Format("{0}&{1}={2}",
                                            url,
                                            Entities.URL_PARAM_KEY_LANGUAGE, AirConfig.Shares.FilterLanguageName);
                    }
                    if (!url.Contains(Entities.KEY_VERSION_NUMBER))
                    {
                        url = String.Format("{0}&{1}={2}",
                                            url,
                                            Entities.KEY_VERSION_NUMBER, Common.GetVersionNumber());
                    }
                }
            }

            // Add J-token
            if (addJtoken && !url.Contains(Entities.URL_NOT_NEED_TOKEN))
            {
                // The token is added only when a user object exists. It is taken from `MainToken`
                // in the shared configuration, not from the user object.
                if (AirSocket.Shares.User != null)
                {
                    // The "?" test is repeated because `addBasicUrl` false may leave a URL without
                    // a query string.
                    if (!url.Contains("?"))
                    {
                        url = String.Format("{0}?{1}={2}",
                                            url,
                                            Entities.URL_PARAM_KEY_JSON_TOKEN, AirConfig.Shares.MainToken.Token);
                    }
                    else
                    {
                        url = String.Format("{0}&{1}={2}",
                                            url,
                                            Entities.URL_PARAM_KEY_JSON_TOKEN, AirConfig.Shares.MainToken.Token);
                    }
                }
            }

            return url;
        }

        /// <summary>
        /// Returns only the version, device type and channel ID parameters, joined by "&amp;" but
        /// with no leading "?" or "&amp;". Callers must add the separator themselves.
        /// </summary>
        public String GetBasicInfoOfUrl()
        {
            return String.Format("{0}={1}&{2}={3}&{4}={5}",
                                 Entities.URL_PARAM_KEY_SOFT_VERSION, Common.GetSoftVersion(),
                                 Entities.URL_PARAM_KEY_DEVICE_TYPE, AirHelper.Device_Type,
                                 Entities.URL_PARAM_KEY_CHANNEL_ID, UrlEncode(Common.GetChannelID())
                                 );
        }

        /// <summary>
        /// Builds a multipart/form-data body in memory: one part per form field, then one file part
        /// with the file's bytes, then the closing boundary. It returns null if the file cannot be
        /// opened or read, or on any other exception.
        /// </summary>
        public NSMutableData GetPostDataFromFile(String fileName, NameValueCollection formData, String boundary)
        {
            NSMutableData returnValue = new NSMutableData();

            try
            {
                StringBuilder bodySb = new StringBuilder();
                // Despite the variable's name, this is the file's name from `Path.GetFileName`,
                // and it is what goes into the file part's header.
                String fileMimeType = Path.GetFileName(fileName);

                // Each field is preceded by a boundary line built from the same boundary string
                // used in the Content-Type header.
                foreach (String key_ in formData.Keys)
                {
                    String value_ = formData[key_];
                    bodySb.AppendFormat(Entities.HTTP_PARAM_BOUNDARY, boundary)
                          .AppendFormat(Entities.HTTP_PARAM_PRAM, key_, value_);
                }

                // The file part's header is written before the bytes, and
                // `HTTP_PARAM_FILE_BOUNDARY` closes that header.
                bodySb.AppendFormat(Entities.HTTP_PARAM_BOUNDARY, boundary)
                      .AppendFormat(Entities.HTTP_PARAM_FILE, fileMimeType)
                      .Append(Entities.HTTP_PARAM_FILE_BOUNDARY);

                Byte[] bufferBefore = Encoding.UTF8.GetBytes(bodySb.ToString());
                // The closing boundary is prepared up front and appended only after the whole file
                // has been copied.
                String boundaryLast = String.Format(Entities.HTTP_PARAM_BOUNDARY_LAST, boundary);
                Byte[] bufferAfter = Encoding.UTF8.GetBytes(boundaryLast);

                returnValue.AppendBytes(bufferBefore);

                // `FileShare.ReadWrite` lets the file be read even while another writer holds it
                // open.
                using (System.IO.FileStream fs = new System.IO.FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    try
                    {
                        // The file is copied in 4 MB chunks directly into the `NSMutableData`, so
                        // the whole file is held in memory with the body.
                        Byte[] bufferContent = new Byte[4096 * 1024];
                        int readByte = 0;
                        while ((readByte = fs.Read(bufferContent, 0, bufferContent.Length)) != 0)
                        {
                            returnValue.AppendBytes(bufferContent, 0, readByte);
                        }

                        // The chunk buffer is zeroed after use so file bytes do not linger in it.
                        if (bufferContent.Length > 0)
                        {
                            Array.Clear(bufferContent, 0, bufferContent.Length);
                        }

                        bufferContent = null;
                    }
                    catch
                    {
                        // A read failure returns null from the method. The caller then fails when
                        // it reads `Length` from the body.
                        return null;
                    }
                }

                returnValue.AppendBytes(bufferAfter);
            }
            catch (ThreadAbortException) { }
            catch (Exception exc)
            {
                System.Console.WriteLine(exc.ToString(), "WebHelper.GetPostData");
                // Any other failure also yields null, after the exception is written to the
                // console.
                returnValue = null;
            }

            return returnValue;
        }

        /// <summary>
        /// Posts a string body with a default form-urlencoded content type, a 20-second timeout and
        /// one retry after a token refresh.
        /// </summary>
        public ExecuteResult PostData(string url, string json, int timeout = 20, int tryCount = 1, String contentType = "application/x-www-form-urlencoded")
        {
            return PostData(url, NSData.FromString(json), contentType, timeout, tryCount); ;
        }

        /// <summary>
        /// Posts a string with the `HTTP_CONTENT_TYPE_TEXT_HTML` content type and no retry.
        /// </summary>
        public ExecuteResult PostDataForTextHtml(string url, string json, int timeout = 20)
        {
            return PostData(url, NSData.FromString(json), Entities.HTTP_CONTENT_TYPE_TEXT_HTML, timeout, 0); ;
        }

        /// <summary>
        /// Posts raw bytes as JSON with no retry by default. Domain checking and basic parameters
        /// still apply through the defaults.
        /// </summary>
        public ExecuteResult PostDataNoChecked(string url, byte[] arrPost, int timeout = 20, int tryCount = 0)
        {
            return PostData(url, NSData.FromArray(arrPost), Entities.HTTP_CONTENT_TYPE_JSON, timeout, tryCount); ;
        }

        /// <summary>
        /// Posts JSON bytes without adding the token, allowing one retry after a token refresh.
        /// </summary>
        public ExecuteResult PostDataWithoutJToken(String url, Byte[] arrPost, Int32 timeout = 20)
        {
            return PostData(url, arrPost, timeout, 1, false);
        }

        /// <summary>
        /// Posts JSON bytes with the token and one retry by default.
        /// </summary>
        public ExecuteResult PostData(String url, Byte[] arrPost, Int32 timeout = 20, Int32 tryCount = 1, Boolean addJtoken = true)
        {
            return PostData(url, NSData.FromArray(arrPost), Entities.HTTP_CONTENT_TYPE_JSON, timeout, tryCount, addJtoken); ;
        }


        /// <summary>
        /// Central POST. It builds the URL, sends synchronously, and maps a non-200 status to a
        /// negative `ErrorCode`. On success it sets `Code` 1 and the body text as `Value`, and a
        /// JSON body then supplies `Code` and `Message`. On 40001 or 40002 it refreshes the token
        /// and resends while `tryCount` is above 0. Unlike `GetString`, it has no special handling
        /// for codes 0 or -99999.
        /// </summary>
        private ExecuteResult PostData(
            string url,
            NSData arrPost,
            string contentType,
            int timeout,
            int tryCount = 0,
            bool addJtoken = true,
            bool appendBasicInfoToUrl = true,
            bool checkDomains = true)
        {
            // A synchronous POST on the main thread blocks the UI, so these calls are logged to
            // the console with their URL.
            if (NSThread.IsMain)
            {
                System.Console.WriteLine("======= WebHelper PostData. URL:{0}", url);
            }

            // `Code` starts at 0 and becomes 1 only after a response without error.
            ExecuteResult returnValue = new ExecuteResult(
                                                 0,
                                                 ""
                                             );

            try
            {
                String resultString = "";
                using (var pool = new NSAutoreleasePool())
                {
                    // `CheckDomain` runs first, then `AppendBasicInfoToUrl` adds the token and,
                    // when `appendBasicInfoToUrl` is true, the basic parameters. The same timeout
                    // applies to the request.
                    NSMutableUrlRequest request = new NSMutableUrlRequest(
                        NSUrl.FromString(AppendBasicInfoToUrl(checkDomains ? url.CheckDomain() : url,
                                            addJtoken,
                                            appendBasicInfoToUrl)),
                                         NSUrlRequestCachePolicy.ReloadIgnoringCacheData,
                                         timeout)
                    {
                        HttpMethod = Parameters.httpMethodPost,
                    };
                    // An empty content type leaves the header unset rather than sending an empty
                    // value.
                    if (contentType.IsNotEmpty())
                    {
                        request[Entities.BUNDLE_CONTENT_TYPE] = contentType;
                    }
                    // Content-Length is the body's byte length, so a 512-byte payload sends "512".
                    request[Entities.BUNDLE_CONTENT_LENGTH] = arrPost.Length.ToString();
                    request.Body = arrPost;
                    request.TimeoutInterval = timeout;

                    // Post
                    NSUrlResponse response = new NSUrlResponse();
                    NSError error;
                    // Blocks until a reply arrives or `timeout` seconds pass.
                    NSData data = NSUrlConnection.SendSynchronousRequest(request, out response, out error);

                    // `resultString` is still empty at this point, so a status error's domain is
                    // empty and its code is the negated status, for example -500.
                    if (response != null)
                    {
                        NSHttpUrlResponse httpResponse = response as NSHttpUrlResponse;
                        if (httpResponse != null && httpResponse.StatusCode != 200)
                        {
                            error = new NSError(
                                new NSString(resultString),
                                (-1) * httpResponse.StatusCode);
                        }
                    }


                    // Result
                    if (error != null)
                    {
                        // A transport error keeps its own code. An HTTP status error keeps the
                        // negated status.
                        returnValue.ErrorCode = (int)error.Code;
                        returnValue.Message = error.ToString();
                    }
                    else
                    {
                        // An empty body leaves `Value` as an empty string, yet `Code` still
                        // becomes 1.
                        if (data != null && data.Length > 0)
                        {
                            resultString = (string)data.ToString(NSStringEncoding.UTF8);
                        }
                        returnValue.Value = resultString;
                        returnValue.Code = 1;

                        // Only bodies containing the `KEY_OK` marker are parsed. Other text is
                        // returned with `Code` 1.
                        if (resultString.Contains(Entities.KEY_OK)) // Filter invalid data, now return not json format
                        {
                            SeldeVia.JsonObject jsonResult = SeldeVia.JsonParser.ParseString(resultString);
                            if (jsonResult != null)
                            {
                                // On a JSON reply, `Code` and `Message` come straight from the
                                // body's success and error fields.
                                returnValue.Code = jsonResult.GetInt(Entities.KEY_SUCCESS);
                                returnValue.Message = jsonResult.GetString(Entities.KEY_ERROR);
                                returnValue.JsonObject = jsonResult;
                                switch (returnValue.Code)
                                {
                                    // Token-failure codes: refresh, then resend the same body with
                                    // one fewer try. When `tryCount` is 0 or the refresh fails,
                                    // the failure result is returned.
                                    case 40001:
                                    case 40002:
                                        if (tryCount > 0
                                            && AirSocket.Shares.RefreshJToken(false))
                                        {
                                            // The resend passes the original `url`, so the URL is
                                            // rebuilt with the refreshed token. `checkDomains` is
                                            // forced to true here.
                                            returnValue = PostData(
                                                url,
                                                arrPost,
                                                contentType,
                                                timeout,
                                                tryCount - 1,
                                                addJtoken,
                                                appendBasicInfoToUrl,
                                                true);
                                        }
                                        break;
                                }
                            }
                        }
                    }
                }
            }
            catch (ThreadAbortException) { }
            catch (Exception exc)
            {
                // Exceptions become `ErrorCode` -1 with the exception text. Unlike `GetString`,
                // nothing is logged.
                returnValue.ErrorCode = -1;
                returnValue.Message = exc.ToString();
            }

            return returnValue;
        }
    }
}
