/*
 * Wraps blocking HTTP calls behind the lazily created singleton Shares, mostly through
 * Foundation's NSUrlConnection, with one HttpWebRequest path for raw downloads. Several request
 * paths first pass the URL through AppendBasicInfoToUrl, which adds app version, device, channel,
 * language and version query parameters and, for a logged-in user, the jtoken. GetString and
 * postData turn each reply into an ExecuteResult: transport errors and non-200 statuses go to
 * ErrorCode, and a JSON body with a "code" field sets Code. When that code is 40001 or 40002 they
 * ask AirSocket to refresh the token and call themselves again with tryCount lowered by one. Each
 * network call here blocks its thread until the response arrives or the timeout runs out.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;
using Foundation;
using Newtonsoft.Json.Linq;
using SeldeVia;
using System.Collections.Specialized;
using System.Text;
using Log = Serilog.Log;
using ObjCRuntime;

namespace GarroVik
{
    public class WebHelper : NSObject
    {
        /// <summary>
        /// Lazily created single instance behind Shares; once set it is read without taking the
        /// lock.
        /// </summary>
        static WebHelper _instance = null;
        static object _objLocker = new object();
        /// <summary>
        /// Double-checked locking: the first null test skips the lock on the common path, and the
        /// second test inside the lock stops two threads that both saw null from each creating an
        /// instance.
        /// </summary>
        public static WebHelper Shares
        {
            get
            {
                if (_instance != null)
                    return _instance;

                lock (_objLocker)
                {
                    if (_instance == null)
                    {
                        _instance = new WebHelper();
                    }
                }

                return _instance;
            }
        }

        /// <summary>
        /// Percent-encodes a query value with HttpUtility, e.g. a space becomes + and &amp; becomes
        /// %26; AppendBasicInfoToUrl uses it for the channel id.
        /// </summary>
        public string UrlEncode(string value)
        {
            var encode = value;
            try
            {
                // On failure the input comes back unchanged.
                encode = System.Web.HttpUtility.UrlEncode(value);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
            return encode;
        }
        
        /// <summary>
        /// Reverses UrlEncode; any exception is printed to the console and the input string is
        /// returned as given.
        /// </summary>
        public string UrlDecode(string value)
        {
            var decode = value;
            try
            {
                decode = System.Web.HttpUtility.UrlDecode(value);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
            return decode;
        }

        /// <summary>
        /// Turns HTML entities such as &amp;amp; back into characters, falling back to the input on
        /// an exception.
        /// </summary>
        public string HtmlDecode(string value)
        {
            var decode = value;
            try
            {
                decode = System.Web.HttpUtility.HtmlDecode(value);
            }
            catch (Exception ex)
            {
                Console.WriteLine("HtmlDecode->{0}", ex.ToString());
            }
            return decode;
        }

        /// <summary>
        /// Downloads url into path and returns true only when a non-empty body was saved and moved
        /// into place.
        /// </summary>
        public bool DownloadFileForSync(string url, string path)
        {
            // Only absolute http or https URLs are accepted, compared without regard to case;
            // anything else returns false before any request is made.
            if(!url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) && !url.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
                return false;

            NSData data;
            NSError err;
            // This overload adds the basic query parameters and jtoken, uses a 30 second timeout
            // and returns null for any non-200 response, so a failed request skips the save branch
            // and returns false.
            data = sendSynchronousRequest(url, out err);
            var nRet = false;
            if (err == null && data != null && data.Length > 0)
            {
                try
                {
                    // The body is written to a sibling temp file first, e.g. a/b.png becomes
                    // a/b.png.tmp, so an existing file at path is deleted only after the new data
                    // has been saved.
                    string tmpfile = path + ".tmp";
                    NSError errSave;
                    // The true argument asks Foundation for an atomic write, and errSave being
                    // null is the only success signal checked.
                    data.Save(tmpfile, true, out errSave);
                    if (errSave == null)
                    {
                        if (File.Exists(path))
                            File.Delete(path);
                        
                        if (tmpfile.IsNotEmpty() && File.Exists(tmpfile))
                            File.Move(tmpfile, path);

                        nRet = true;
                    }
                    data.Dispose();
                }
                catch (Exception ex)
                {
                    Console.WriteLine("DownloadFileForSync->{0}", ex.ToString());
                }
            }
            return nRet;
        }

        /// <summary>
        /// Core GET/POST helper behind GetString: sends url after CheckDomain, waits up to timer
        /// seconds and returns the body, leaving error null on success. An empty url returns null
        /// with no error.
        /// </summary>
        NSData sendSynchronousRequest(string url, int timer, out NSError error, string jsonParam = "")
        {
            NSData returnData = null;
            error = null;
            if (string.IsNullOrEmpty(url))
                return returnData;
            
            try
            {
                using (new NSAutoreleasePool())
                {
                    using (NSMutableUrlRequest request = new NSMutableUrlRequest())
                    {
                        NSUrlResponse urlResponse = null;
                        

                        try
                        {
                            string newUrl = url.CheckDomain().TrimStart();
                            request.HttpMethod = "GET";
                            // If the NSUrl constructor throws for this string, the catch retries
                            // with NSUrl.FromString.
                            try
                            {
                                request.Url = new NSUrl(newUrl);
                                // A non-empty jsonParam turns the request into a POST carrying
                                // that text as a JSON body; otherwise it stays a GET.
                                if (!string.IsNullOrEmpty(jsonParam))
                                {
                                    request.Body = NSData.FromString(jsonParam);
                                    request["Content-Type"] = "application/json; charset=UTF-8";
                                    request.HttpMethod = "POST";
                                }
                               
                            }
                            catch (Exception)
                            {
                                request.Url = NSUrl.FromString(newUrl);
                            }

                            request.TimeoutInterval = timer;
                            // Blocks the calling thread until the response arrives or
                            // TimeoutInterval elapses.
                            returnData = NSUrlConnection.SendSynchronousRequest(request, out urlResponse, out error);

                            // Foundation does not report HTTP status codes as errors, so a
                            // completed exchange with any status other than 200 is turned into an
                            // NSError here. Its domain is the body text and its code the negated
                            // status, e.g. 404 becomes -404. The body is still returned alongside
                            // that error.
                            if (error == null && urlResponse != null)
                            {
                                var responseStr = returnData != null ? returnData.ToString() : "";

                                var response = urlResponse as NSHttpUrlResponse;
                                if (response != null && response.StatusCode != 200)
                                    error = new NSError((NSString)responseStr, -1 * response.StatusCode);
                            }
                        }
                        catch(ThreadAbortException ex)
                        {

                        }
                        catch (Exception ex)
                        {
                            // Other exceptions are logged and the method still returns returnData,
                            // which may already hold a body.
                            Log.Warning(ex.ToString(), "SendSynchronousRequest");
                        }
                    }
   
                }
            }
            catch (ThreadAbortException ex1)
            {
            }
            catch (Exception ex)
            {
                Log.Warning(ex.ToString (), "SendSynchronousRequest");
            }
                     
            return returnData;
        }

        /// <summary>
        /// Plain GET without CheckDomain, basic parameters or jtoken, which also hands back the
        /// response object so callers can read its status or headers. Non-200 statuses are mapped
        /// to an NSError with the negated status as its code, as in the private overload.
        /// </summary>
        public NSData SendSynchronousRequest(string url, int timer, out NSError error, out NSUrlResponse response)
        {
            NSData returnData = null;
            error = null;
            response = null;
            
            if (string.IsNullOrEmpty(url))
                return returnData;

            try
            {
                using (new NSAutoreleasePool())
                {
                    using (NSMutableUrlRequest request = new NSMutableUrlRequest())
                    {
                        try
                        {
                            // The NSUrl constructor may throw on a malformed string; that
                            // exception is only printed and null is returned.
                            request.Url = new NSUrl(url);
                            request.HttpMethod = "GET";
                            request.TimeoutInterval = timer;
                            returnData = NSUrlConnection.SendSynchronousRequest(request, out response, out error);

                            if (error == null && response != null)
                            {
                                var responseStr = returnData != null ? returnData.ToString() : "";

                                var nHTTPResponse = response as NSHttpUrlResponse;
                                if (nHTTPResponse != null && nHTTPResponse.StatusCode != 200)
                                    error = new NSError((NSString)responseStr, -1 * nHTTPResponse.StatusCode);
                            }
                        }
                        catch (ThreadAbortException ex)
                        {
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine("sendSynchronousRequest.ex = " + ex.ToString());
                        }
                    }
                   
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("SendSynchronousRequest->{0}", ex.ToString());
            }
            
            return returnData;

        }




        /// <summary>
        /// GET with a fixed 30 second timeout; any error, including a non-200 status, is logged and
        /// turned into a null result, so callers only ever see data or null.
        /// </summary>
        public NSData SendSynchronousRequest(string url, bool appendBasicParam = true)
        {
            NSError err = null;
            NSData data = null;

            if (appendBasicParam)
            {
                // AppendBasicInfoToUrl adds only the parameters that are not already present, so
                // an already decorated URL does not get duplicates.
                url = AppendBasicInfoToUrl(url);
            }

            data = sendSynchronousRequest(url, 30, out err);

            if (err != null)
            {
                Log.Information(string.Format("SendSynchronousRequest Code ={0}, Message ={1}", err.Code, err.ToString()));

                data = null;
            }

            return data;
        }

        /// <summary>
        /// Download variant used by DownloadFileForSync: decorates the URL with basic info and
        /// jtoken and, unlike the overload above, leaves error null on a non-200 status and returns
        /// null data instead.
        /// </summary>
        NSData sendSynchronousRequest(string url, out NSError error)
        {
            NSData returnData = null;
            error = null;

            try
            {
                using (new NSAutoreleasePool())
                {
                    using (NSMutableUrlRequest request = new NSMutableUrlRequest())
                    {
                        // This placeholder response is replaced by the out argument of the request
                        // call.
                        NSUrlResponse urlResponse = new NSUrlResponse();

                        // NSUrl.FromString yields null for a string it cannot parse; in that case
                        // no request is sent and both data and error stay null.
                        var nUrl = NSUrl.FromString(AppendBasicInfoToUrl(url.CheckDomain()));

                        if (nUrl != null)
                        {
                            try
                            {
                                request.Url = nUrl;
                                request.HttpMethod = "GET";
                                request.TimeoutInterval = 30;
                                returnData = NSUrlConnection.SendSynchronousRequest(request, out urlResponse, out error);
                                // The pattern match both casts and tests, so a non-HTTP response
                                // that comes with no error keeps its data.
                                if (error != null || (urlResponse is NSHttpUrlResponse httpResponse && httpResponse.StatusCode != 200))
                                {
                                    returnData = null;
                                }
                            }
                            catch (ThreadAbortException ex)
                            {
                            }
                            catch (Exception ex)
                            {
                                Log.Warning(ex.ToString(), "sendSynchronousRequest");
                            }
                        }
                    }

                }
            }
            catch (ThreadAbortException ex)
            {
            }
            catch (Exception ex)
            {
                Console.WriteLine("sendSynchronousRequest.ex = " + ex.ToString());
            }
            return returnData;

        }

        /// <summary>
        /// POSTs a file as multipart form data and returns "1" for HTTP 200, the status code as
        /// text for any other HTTP response, or an empty string after a transport error or
        /// exception.
        /// </summary>
        public string PostToJira(string url, string zipFile, string fromModule)
        {
            String postresult = "";

            // Adding the suffix tags both log calls below with the caller's module and this
            // method, e.g. "Upload->PostToJira".
            fromModule += "->PostToJira";

            try
            {
                using (new NSAutoreleasePool())
                {
                    // Bypasses the local cache; the 20 passed here is the same 20 second timeout
                    // that TimeoutInterval sets again.
                    var request = new NSMutableUrlRequest(NSUrl.FromString(url.CheckDomain()),
                        NSUrlRequestCachePolicy.ReloadIgnoringLocalCacheData,
                        20)
                    {
                        HttpMethod = "POST", TimeoutInterval = 20
                    };
                    
                    //Attach file
                    String Boundary = Common.RandomBoundary();
                    request["Content-Type"] = ("application/zip");
                    request["Content-Type"] = ("multipart/form-data; boundary=" + Boundary);
                    request["X-Atlassian-Token"] = ("nocheck");
                    request["Authorization"] = ("Basic YOUR_BASIC_CREDENTIALS");

                    // The boundary here must be the same value as in the Content-Type header,
                    // because GetPostDataFromFile writes it between the parts and the server
                    // splits the body on it.
                    request.Body = (NSData)GetPostDataFromFile(zipFile, new NameValueCollection(), Boundary);
                    // Content-Length covers the whole multipart body: part headers, file bytes and
                    // the closing boundary.
                    request["Content-Length"] = request.Body.Length.ToString();

                    NSUrlResponse response = new NSUrlResponse();
                    // This NSError is only a placeholder: the out parameter of the next call
                    // overwrites it.
                    NSError err = new NSError(new NSString(fromModule), 0, new NSDictionary());
                    NSData data = NSUrlConnection.SendSynchronousRequest(request, out response, out err);

                    if (err != null)
                    {
                        Log.Warning(err.ToString(), fromModule);
                    }
                    else
                    {
                        if (data != null && data.Length > 0)
                        {
                            // The body text is kept only when the response is not an HTTP
                            // response; otherwise the status check below replaces it.
                            postresult = data.ToString();
                        }
                        if (response != null)
                        {
                            var httpResponse = response as NSHttpUrlResponse;
                            if (httpResponse != null)
                            {
                                long rawStatusCode = httpResponse.StatusCode;
                                
                                // Only 200 counts as success; a 401, for example, yields "401".
                                if (rawStatusCode == 200)
                                {
                                    postresult = "1";
                                }
                                else
                                {
                                    postresult = httpResponse.StatusCode.ToString();
                                }
                            }
                        }
                    }
                    // Releases the native response and request objects; an exception jumps past
                    // these lines to the catch.
                    response?.Dispose();
                    request?.Dispose();
                }
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception e)
            {
                Log.Warning(e, fromModule);
            }
            return postresult;
        }

        /// <summary>
        /// Appends strKey=strValue, using ? for the first parameter and &amp; after that, e.g.
        /// "a?x=1" with k and v gives "a?x=1&amp;k=v". Neither part is encoded, and the result is
        /// both written back through ref and returned.
        /// </summary>
        public string UrlAddParams(ref string strUrl, string strKey, string strValue)
        {
            var strParamsKey = "{0}?{1}={2}";
            if (strUrl.Contains("?"))
            {
                strParamsKey = "{0}&{1}={2}";
            }

            strUrl = String.Format(strParamsKey, strUrl, strKey, strValue);
            return strUrl;
        }

        /// <summary>
        /// POSTs postDataString as UTF-8 JSON and returns the response body text, or an empty
        /// string on a transport error, an empty body or an exception. The HTTP status is not
        /// inspected, and no basic parameters or jtoken are added.
        /// </summary>
        public string PostStringForJson(string url, string postDataString, string fromModule)
        {
            String postresult = "";
            fromModule += "->PostStringForJson";
            try
            {
                using (new NSAutoreleasePool())
                {
                    var request = new NSMutableUrlRequest(NSUrl.FromString(url.CheckDomain()),
                        NSUrlRequestCachePolicy.ReloadIgnoringLocalCacheData,
                        30)
                    {
                        HttpMethod = "POST",
                        TimeoutInterval = 30,
                        Body = NSData.FromArray(Encoding.UTF8.GetBytes(postDataString))
                    };
                    // The header uses the UTF-8 byte count, not the character count: "é" is one
                    // char but two bytes.
                    request["Content-Length"] = Encoding.UTF8.GetByteCount(postDataString).ToString();
                    request["Content-Type"] = "application/json";
                    NSUrlResponse response = new NSUrlResponse();
                    NSError err = new NSError(new NSString(fromModule), 0, new NSDictionary());
                    NSData data = NSUrlConnection.SendSynchronousRequest(request, out response, out err);
                    if (err != null)
                    {
                        Log.Warning(err.ToString(), fromModule);
                    }
                    else if (data != null && data.Length > 0)
                    {
                        postresult = data.ToString();
                    }
                    response?.Dispose();
                    request?.Dispose();
                }
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception e)
            {
                Log.Warning(e, fromModule);
            }
            return postresult;
        }


       

        /// <summary>
        /// 发送数据到GA(http://www.google-analytics.com/mp/collect),原理是采用POST方式
        /// </summary>
        public string PostStringForGA(string url, string postDataString)
        {
            // Same flow as PostStringForJson but without a Content-Type header: returns the body
            // text, or an empty string on failure.
            String postresult = "";
            try
            {
                using (new NSAutoreleasePool())
                {
                    var request = new NSMutableUrlRequest(NSUrl.FromString(url.CheckDomain()),
                        NSUrlRequestCachePolicy.ReloadIgnoringLocalCacheData,
                        30)
                    {
                        HttpMethod = "POST",
                        TimeoutInterval = 30,
                        Body = NSData.FromArray(Encoding.UTF8.GetBytes(postDataString))
                    }; 
                    request["Content-Length"] = Encoding.UTF8.GetByteCount(postDataString).ToString();
                    NSUrlResponse response = new NSUrlResponse();
                    NSError err = new NSError(new NSString("PostStringForGA"), 0, new NSDictionary());
                    NSData data = NSUrlConnection.SendSynchronousRequest (request, out response, out err);
                    if (err != null)
                    {
                        Log.Warning(err.ToString(), "PostStringForGA");
                    }
                    else if (data != null && data.Length > 0)
                    {
                        postresult = data.ToString();
                    }
                    response?.Dispose();
                    request?.Dispose();
                }
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception e)
            {
                Log.Warning(e, "PostStringForGA");
            }
            return postresult;
        }

   


        /// <summary>
        /// GET shortcut for the overload below, with no POST body.
        /// </summary>
        private MemoryStream getDataFromUrl(string url, int timeoutSecond)
        {
            return getDataFromUrl(url, timeoutSecond, null);
        }

        /// <summary>
        /// Fetches url, decorated by AppendBasicInfoToUrl, through HttpWebRequest and follows
        /// redirects. It returns the whole body in a MemoryStream that is not rewound, or null if
        /// anything throws, so readers must reset Position.
        /// </summary>
        private MemoryStream getDataFromUrl(string url, int timeoutSecond,byte[] arrPost)
        {
            MemoryStream ms = null;
            HttpWebRequest httpRequest = null;
            System.Net.HttpWebResponse loHttpResponse = null;

            try
            {
                httpRequest = System.Net.WebRequest.Create(AppendBasicInfoToUrl(url)) as HttpWebRequest;

                // Timeout is in milliseconds, so a timeoutSecond of 15 becomes 15000.
                httpRequest.Timeout = timeoutSecond * 1000;
                httpRequest.AllowAutoRedirect = true;
                httpRequest.Method = "GET";

                // A non-empty arrPost switches to a form-urlencoded POST; the body has to be
                // written before GetResponse sends the request.
                if (arrPost != null && arrPost.Length > 0)
                {
                    httpRequest.Method = "POST";
                    httpRequest.ContentLength = arrPost.Length;
                    httpRequest.ContentType = "application/x-www-form-urlencoded";
                    Stream mystream = httpRequest.GetRequestStream();
                    mystream.Write(arrPost, 0, arrPost.Length);
                    mystream.Close();
                }

                loHttpResponse = httpRequest.GetResponse() as System.Net.HttpWebResponse;
                MemoryStream msReturn = new MemoryStream();

                // The body is read only when the server announced a length or a content type;
                // otherwise an empty stream goes on to decompression.
                if (loHttpResponse.ContentLength > 0 || !string.IsNullOrEmpty(loHttpResponse.ContentType))
                {
                    using (Stream _Stream = loHttpResponse.GetResponseStream())
                    {
                        Byte[] arrBuffer = new Byte[4096];
                        // Copies in 4 KB chunks until Read returns 0 at the end of the stream.
                        int cbBuffer = _Stream.Read(arrBuffer, 0, arrBuffer.Length);
                        while (cbBuffer > 0)
                        {
                            msReturn.Write(arrBuffer, 0, cbBuffer);
                            cbBuffer = _Stream.Read(arrBuffer, 0, arrBuffer.Length);
                        }
                    }
                }
                ms = decompressGZipStream(msReturn, loHttpResponse);
                // When the body was decompressed into a new stream the raw one is no longer
                // needed; otherwise msReturn is itself the result and must stay open.
                if (msReturn != ms)
                {
                    msReturn.Close();
                }
            }
            catch (Exception ex)
            {

            }
            finally
            {
                // Closing the response in finally releases it on both success and failure.
                if (loHttpResponse != null)
                    loHttpResponse.Close();
            }

            return ms;
        }

        /// <summary>
        /// Decompresses msReturn when the response has any header named Content-Encoding, compared
        /// without regard to case, and otherwise returns msReturn itself. If gzip decoding throws,
        /// msReturn is returned as the fallback.
        /// </summary>
        private MemoryStream decompressGZipStream(MemoryStream msReturn, WebResponse wbResponse)
        {
            MemoryStream ms = null;
            try
            {
                bool isGZIP = false;
                foreach (var tKey in wbResponse.Headers)
                {
                    if (((string)tKey).ToLower() == "content-encoding")
                    {
                        isGZIP = true;
                        break;
                    }
                }

                if (!isGZIP)
                {
                    ms = msReturn;
                    return ms;
                }

                // The copy loop left the position at the end, so it is rewound before GZipStream
                // reads from it.
                msReturn.Seek(0, SeekOrigin.Begin);
                var stCom = new System.IO.Compression.GZipStream(msReturn, System.IO.Compression.CompressionMode.Decompress);
                var buffer = new byte[5120];

                var intOffset = 0;
                intOffset = stCom.Read(buffer, 0, buffer.Length);
                ms = new MemoryStream();

                while (intOffset > 0)
                {
                    ms.Write(buffer, 0, intOffset);
                    intOffset = stCom.Read(buffer, 0, buffer.Length);
                }
            }
            catch
            {
                ms = msReturn;
            }
            return ms;
        }

        /// <summary>
        /// Downloads url and wraps the bytes in NSData, returning null when the fetch fails;
        /// timeout is in seconds.
        /// </summary>
        public NSData GetImageDataFromUrl(string url, int timeout)
        {
            NSData data = null;
            try
            {
                MemoryStream ms = getDataFromUrl(url, timeout);

                if (ms != null)
                {
                    // getDataFromUrl hands back the stream positioned after its last write, so it
                    // is rewound here; otherwise NSData would read nothing.
                    ms.Position = 0;
                    data = NSData.FromStream(ms);
                    ms.Close();
                    ms.Dispose();
                }
            }
            catch (Exception e)
            {
                Log.Warning(e, "WebHelper.GetImageData");   
            }
            return data;
        }

        /// <summary>
        /// Requests a config value for key. The key and the current user's account, device and
        /// country (empty strings when there is no user) go into compact JSON. That JSON is
        /// encrypted and sent as the q query parameter through GetString with its defaults.
        /// </summary>
        public ExecuteResult GetCommonConfig(string key)
        {
            GarroVik.AirSocket socket = GarroVik.AirSocket.Shares;

            JObject obj = new JObject();
            obj.Add("key", key);
            obj.Add("account_id", socket.User?.AccountId ?? "");
            obj.Add("device_id", socket.User?.DeviceID ?? "");
            obj.Add("country", socket.User?.Country ?? "");

            // Formatting.None keeps the JSON on one line with no indentation before encryption.
            var encryption = AirHelper.GetEncryptString(obj.ToString(Newtonsoft.Json.Formatting.None), AirCommon.Get_New_Key);

            string url = String.Format("{0}?q={1}", AirSetting.UrlGetCommonConfig, encryption);

            return WebHelper.Shares.GetString(url);
        }

        /// <summary>
        /// 20 second timeout with a timestamp, jtoken and one token-refresh retry.
        /// </summary>
        public ExecuteResult GetString(String url)
        {
            return GetString(url, 20);
        }

        /// <summary>
        /// tryCount 0: an expired-token code is returned to the caller without refreshing or
        /// retrying.
        /// </summary>
        public ExecuteResult GetStringWithoutTry(String url)
        {
            return GetString(url, 20, true, "", 0, true, false, false);
        }


        public ExecuteResult GetString(String url, int timeout, string jsonParam = "")
        {
            return GetString(url, timeout, true, jsonParam, 1, true, false, false);
        }

        /// <summary>
        /// Neither jtoken nor retry: with tryCount 0 a token code comes back as it is.
        /// </summary>
        public ExecuteResult GetStringWithoutJtoken(String url, int timeout, string jsonParam = "")
        {
            return GetString(url, timeout, true, jsonParam, 0, false, false, false);
        }


        /// <summary>
        /// Adds session as a query parameter, unencoded, using &amp; when the URL already has a
        /// query, then sends a GET with one retry allowed.
        /// </summary>
        public ExecuteResult GetString(String url, String session, int timeout, bool addJtoken = true)
        {
            if (url.Contains("?"))
            {
                url = String.Format("{0}&{1}={2}", url, "session", session);
            }
            else
            {
                url = String.Format("{0}?{1}={2}", url, "session", session);
            }
            return GetString(url, timeout, true, "", 1, addJtoken, false, false);
        }

        public ExecuteResult GetString(String url, String session)
        {
            return GetString(url, session, 20);
        }

        /// <summary>
        /// Same session handling as above but with tryCount 0, so no token-refresh retry.
        /// </summary>
        public ExecuteResult GetStringWithoutTry(String url, String session)
        {
            if (url.Contains("?"))
            {
                url = String.Format("{0}&{1}={2}", url, "session", session);
            }
            else
            {
                url = String.Format("{0}?{1}={2}", url, "session", session);
            }
            return GetString(url, 20, true, "", 0, true, false, false);
        }

        /// <summary>
        /// Central request method returning an ExecuteResult. Code stays 0, with ErrorCode set, on
        /// a transport or HTTP error; it becomes 1 when a body arrives, and a JSON body with a
        /// "code" field replaces it with that value. tryCount bounds the token-refresh retries, and
        /// returnNSData skips decoding and puts the raw NSData in Value.
        /// </summary>
        public ExecuteResult GetString(String url, int timeout, bool addTimeStamp, string jsonParam = "", int tryCount = 1, bool addJtoken = true, bool allowServicesTip = false, bool returnNSData = false)
        {
            var result = new ExecuteResult { Code = 0, Message = "", Value = "" };
            try
            {
                var url2Request = url;
                // The _t millisecond stamp gives each call a distinct URL.
                if (addTimeStamp)
                {
                    var nt = DateTimeHelper.CurrentUnixMilliseconds.ToString();
                    if (url2Request.Contains("?"))
                    {
                        url2Request = String.Format("{0}&{1}={2}", url2Request, "_t", nt);
                    }
                    else
                    {
                        url2Request = String.Format("{0}?{1}={2}", url2Request, "_t", nt);
                    }
                }
                
                // Basic parameters and jtoken are added after _t, so a retry that starts again
                // from url gets a fresh stamp and the current token.
                url2Request = AppendBasicInfoToUrl(url2Request, addJtoken);
                var data = sendSynchronousRequest(url2Request, timeout, out NSError error, jsonParam);
                if(error != null)
                {
                    // For a non-200 reply this is the negated status, e.g. -500 for a 500.
                    result.ErrorCode = (int)error.Code;
                    result.Message = error.ToString();
                }
                else if (data != null)
                {
                    result.Code = 1;
                    if (returnNSData)
                    {
                        result.Value = data;
                    }
                    else
                    {
                        var res = (string)data.ToString(NSStringEncoding.UTF8);
                        result.Value = res;
                        // Only bodies containing a quoted "code" key are parsed as JSON; anything
                        // else stays at Code 1 with the raw text in Value.
                        if (res.Contains("\"code\""))
                        {
                            var dict = JsonParser.ParseString(res);
                            if (dict != null)
                            {
                                result.Code = dict.GetInt("code");
                                result.JsonObject = dict;
                                switch (result.Code)
                                {
                                    // Token-expired codes: after RefreshJToken succeeds, the whole
                                    // request is repeated from the original url with tryCount - 1,
                                    // so tryCount 1 allows one retry and the retried call cannot
                                    // retry again. If the refresh fails, the 40001 or 40002 result
                                    // is returned.
                                    case 40001:
                                    case 40002:
                                        if(tryCount > 0 && AirSocket.Shares.RefreshJToken(false))
                                            result = GetString(url, timeout, addTimeStamp, jsonParam, tryCount - 1, addJtoken, allowServicesTip, returnNSData); //Token失效刷新Token
                                        break;
                                    // Service error: the tip is shown only for callers that opt
                                    // in, and it is marshalled to the main thread because this
                                    // request may be running on a worker thread.
                                    case -99999:
                                        if (allowServicesTip)
                                            BeginInvokeOnMainThread(() => WinHelper.ShowServicesErrorTip(dict));
                                        break;
                                    // A JSON code of 0 may carry a more specific error_code and a
                                    // msg, which replace Code and Message.
                                    case 0:
                                        if (dict.ContainsKey("error_code"))
                                            result.Code = dict.GetInt("error_code");

                                        if (dict.ContainsKey("msg"))
                                            result.Message = dict.GetString("msg");
                                        break;
                                }
                            }
                        }
                    }
                }
            }
            catch (ThreadAbortException ex)
            {
            }
            catch (Exception ex)
            {
                // Exceptions surface as ErrorCode -1 with the exception text in Message.
                result.ErrorCode = -1;
                result.Message = ex.ToString();
                Log.Warning(ex, "WebHelper.GetString");
            }
            return result;
        }

        public string AppendBasicInfoToUrl(string url, bool addJtoken = true, bool addBasicUrl = true)
        {
            if(addBasicUrl)
            {
                if (!url.Contains("?"))
                {
                    url = String.Format("{0}?app_ver={1}&device_type={2}&app_channel={3}&lang={4}&version={5}"
                        , url, Common.GetSoftVersion(), AirHelper.Device_Type, UrlEncode(Common.GetChannelID()), AirConfig.Shares.FilterLanguageName, Common.GetVersionNumber());
                }
                else
                {
                    if(!url.Contains("app_ver="))
                        url = String.Format("{0}&app_ver={1}", url
                        , Common.GetSoftVersion());
                    if (!url.Contains("device_type="))
                        url = String.Format("{0}&device_type={1}", url
                        , AirHelper.Device_Type);
                    if (!url.Contains("app_channel="))
                        url = String.Format("{0}&app_channel={1}", url
                        , UrlEncode(Common.GetChannelID()));
                    if (!url.Contains("lang="))
                        url = String.Format("{0}&lang={1}", url
                        , AirConfig.Shares.FilterLanguageName);
                    if (!url.Contains("version="))
                        url = String.Format("{0}&version={1}", url
                        , Common.GetVersionNumber());
                }
            }

            // jtoken is added only when it is requested, not already present and AirSocket has a
            // user; the value comes from AirConfig's main token.
            if (addJtoken && !url.Contains("jtoken=") && AirSocket.Shares.User != null)
            {
                if (!url.Contains("?"))
                {
                    url = String.Format("{0}?jtoken={1}", url, AirConfig.Shares.MainToken.Token);
                }
                else
                {
                    url = String.Format("{0}&jtoken={1}", url, AirConfig.Shares.MainToken.Token);
                }
            }

            return url;
        }

        /// <summary>
        /// Returns only the first three basic parameters as a bare query fragment with no leading ?
        /// or &amp;, for callers that assemble the URL themselves.
        /// </summary>
        public string GetBasicInfoOfUrl()
        {
            return string.Format("app_ver={0}&device_type={1}&app_channel={2}", Common.GetSoftVersion()
                        , AirHelper.Device_Type, UrlEncode(Common.GetChannelID()));
        }


        /// <summary>
        /// Builds a multipart/form-data body: one part per formData entry, then a part named file
        /// holding the file's bytes, then the closing boundary. With boundary B and file x.zip, the
        /// file part starts "\r\n--B\r\nContent-Disposition: form-data; name="file";
        /// filename="x.zip"\r\nContent-Type: application/octet-stream\r\n\r\n" and the body ends
        /// "\r\n--B--\r\n". Returns null if the file cannot be opened or read.
        /// </summary>
        public NSMutableData GetPostDataFromFile(string fileName, NameValueCollection formData, string boundary)
        {
            NSMutableData result = new NSMutableData();
            try
            {
                var sb = new StringBuilder();
                string fileShortName = Path.GetFileName(fileName);
                foreach (String key in formData.Keys)
                {
                    String value = formData[key];
                    // Each part opens with CRLF, two dashes and the boundary; field values are
                    // written as given.
                    sb.AppendFormat("\r\n--{0}\r\n", boundary)
                        .AppendFormat("Content-Disposition: form-data; name=\"{0}\";\r\n\r\n{1}", key, value);
                }

                sb.AppendFormat("\r\n--{0}\r\n", boundary)
                    .AppendFormat(@"Content-Disposition: form-data; name=""file""; filename=""{0}""" + "\r\n", fileShortName)
                    .Append("Content-Type: application/octet-stream\r\n\r\n");

                byte[] head = System.Text.Encoding.UTF8.GetBytes(sb.ToString());
                string foot = String.Format("\r\n--{0}--\r\n", boundary);
                byte[] tailer = System.Text.Encoding.UTF8.GetBytes(foot);

                result.AppendBytes(head);
                // FileShare.ReadWrite lets the file be read even while another handle has it open
                // for writing.
                using (FileStream fileStream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    try
                    {
                        // Reads 4 MB at a time and appends only bytesRead, since the last read is
                        // usually shorter than the buffer.
                        Byte[] block = new Byte[1024 * 1024 * 4]; //4M
                        var bytesRead = 0;
                        while ((bytesRead = fileStream.Read(block, 0, block.Length)) != 0)
                        {
                            result.AppendBytes(block, 0, bytesRead);
                        }
                        if (block.Length > 0)
                            Array.Clear(block, 0, block.Length);
                        block = null;
                    }
                    catch
                    {
                        // A read error abandons the whole body; returning here still disposes the
                        // stream through using.
                        return null;
                    }
                }
                // The two dashes after the boundary mark the end of the multipart body.
                result.AppendBytes(tailer);
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString(), "GetPostData");
                // A failure to open the file, such as a missing path, also yields null.
                result = null;
            }
            return result;
        }

        public ExecuteResult PostData(String url, string json, int timeout = 20, int tryCount = 1, string contentType = "application/x-www-form-urlencoded")
        {
            // Like the byte[] overloads, this one passes tryCount on to postData.
            return postData(url, NSData.FromString(json), contentType, timeout, tryCount);
        }

        /// <summary>
        /// Sends the string as text/html with no retry on an expired token.
        /// </summary>
        public ExecuteResult PostDataForTextHtml(String url, string json, int timeout = 20)
        {
            return postData(url, NSData.FromString(json), "text/html", timeout, 0);
        }

        /// <summary>
        /// Form-urlencoded bytes with tryCount defaulting to 0, so an expired token is not
        /// refreshed unless the caller asks for it.
        /// </summary>
        public ExecuteResult PostDataNoChecked(String url, byte[] arrPost, int timeout = 20, int tryCount = 0)
        {
            return postData(url, NSData.FromArray(arrPost), "application/x-www-form-urlencoded", timeout, tryCount);
        }

        /// <summary>
        /// Form post without jtoken but with one retry allowed.
        /// </summary>
        public ExecuteResult PostDataWithoutJToken(String url, byte[] arrPost, int timeout = 20)
        {
            return PostData(url, arrPost, timeout, 1, false);
        }

        /// <summary>
        /// Form-urlencoded byte post with one retry and a jtoken by default.
        /// </summary>
        public ExecuteResult PostData(String url, byte[] arrPost, int timeout = 20, int tryCount = 1, bool addJtoken = true)
        {
            return postData(url, NSData.FromArray(arrPost), "application/x-www-form-urlencoded", timeout, tryCount, addJtoken);
        }

        /// <summary>
        /// Shared POST: decorates url, sends postdata with the given content type and maps the
        /// reply into an ExecuteResult much as GetString does, including the token-refresh retry
        /// bounded by tryCount.
        /// </summary>
        ExecuteResult postData(String url, NSData postdata, string contentType, int timeout, int tryCount = 0, bool addJtoken = true, bool addBasicUrl = true)
        {
            // Only a console note: a synchronous post on the main thread blocks it until the reply
            // or the timeout, but the request is still sent.
            if(NSThread.IsMain)
            {
                Console.WriteLine("postData in NSThread.IsMain url ={0}", url);
            }

            var result = new ExecuteResult(0, "");
            try
            {
                var postresult = "";
                using (new NSAutoreleasePool())
                {
                    var request = new NSMutableUrlRequest(NSUrl.FromString(AppendBasicInfoToUrl(url.CheckDomain(), addJtoken, addBasicUrl)), NSUrlRequestCachePolicy.ReloadIgnoringLocalCacheData, timeout)
                    {
                        HttpMethod = "POST"
                    };
                    // An empty contentType leaves the header off.
                    if(contentType.IsNotEmpty())
                    {
                        request["Content-Type"] = contentType;
                    }
                    // The length is taken from the body's byte count.
                    request["Content-Length"] = postdata.Length.ToString();
                    request.Body = postdata;
                    request.TimeoutInterval = timeout;
                    NSUrlResponse response = new NSUrlResponse();
                    var data = NSUrlConnection.SendSynchronousRequest(request, out response, out NSError err);
                    // A non-200 status becomes an NSError with an empty domain, because postresult
                    // is still empty at this point, and the negated status as its code, e.g. 403
                    // becomes -403.
                    if (response != null)
                    {
                        if (response is NSHttpUrlResponse httpResponse && httpResponse.StatusCode != 200)
                            err = new NSError((NSString)postresult, -1 * httpResponse.StatusCode);
                    }

                    if (err != null)
                    {
                        result.ErrorCode = (int)err.Code;
                        result.Message = err.ToString();
                    }
                    else
                    {
                        // An empty body still counts as success: Code 1 and an empty Value.
                        if (data != null && data.Length > 0)
                        {
                            postresult = (string)data.ToString(NSStringEncoding.UTF8);
                        }
                        result.Value = postresult;
                        result.Code = 1;
                        if (postresult.Contains("\"code\""))
                        {
                            var dict = JsonParser.ParseString(postresult);
                            if (dict != null)
                            {
                                // Unlike GetString, msg is copied into Message for every parsed
                                // JSON reply, not only for code 0.
                                result.Code = dict.GetInt("code");
                                result.Message = dict.GetString("msg");
                                result.JsonObject = dict;
                                switch (result.Code)
                                {
                                    case 40001:
                                    case 40002:
                                        // Retries from the original url with the same postdata, so
                                        // the refreshed jtoken is appended again; tryCount - 1
                                        // stops after the allowed number of retries.
                                        if(tryCount > 0 && AirSocket.Shares.RefreshJToken(false))
                                            result = postData(url, postdata, contentType, timeout, tryCount - 1, addJtoken, addBasicUrl); //Token失效刷新Token
                                        break;
                                }
                            }
                        }
                    }
                }
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception e)
            {
                result.ErrorCode = -1;
                result.Message = e.ToString();
            }
            return result;
        }
    }
}
