using System;
using System.Collections.Concurrent;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace GarroVik.Tests
{
    /// <summary>
    /// The program's HTTP calls (WebHelper, through the URL-loading stand-in) against a small server on this machine.
    /// </summary>
    public class WebHelperTests
    {
        sealed class Received
        {
            public string Method;
            public Uri Url;
            public NameValueCollection Headers;
            public byte[] Body;
        }

        /// <summary>
        /// Answers every request with one status and body, and keeps what it received.
        /// </summary>
        sealed class LocalServer : IDisposable
        {
            readonly HttpListener _listener = new HttpListener();
            readonly int _status;
            readonly byte[] _reply;
            public readonly ConcurrentQueue<Received> Requests = new ConcurrentQueue<Received>();
            public readonly string Url;

            public LocalServer(int status, string reply)
            {
                _status = status;
                _reply = Encoding.UTF8.GetBytes(reply);
                Url = string.Format("http://127.0.0.1:{0}/", FreePort());
                _listener.Prefixes.Add(Url);
                _listener.Start();
                Task.Run(serve);
            }

            async Task serve()
            {
                while (true)
                {
                    HttpListenerContext context;
                    try
                    {
                        context = await _listener.GetContextAsync();
                    }
                    catch (Exception)
                    {
                        return;
                    }
                    var body = new MemoryStream();
                    await context.Request.InputStream.CopyToAsync(body);
                    Requests.Enqueue(new Received
                    {
                        Method = context.Request.HttpMethod,
                        Url = context.Request.Url,
                        Headers = context.Request.Headers,
                        Body = body.ToArray(),
                    });
                    context.Response.StatusCode = _status;
                    context.Response.ContentLength64 = _reply.Length;
                    await context.Response.OutputStream.WriteAsync(_reply, 0, _reply.Length);
                    context.Response.Close();
                }
            }

            public Received Single()
            {
                Assert.Single(Requests);
                Requests.TryPeek(out var request);
                return request;
            }

            public void Dispose()
            {
                _listener.Close();
            }
        }

        internal static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        /// <summary>
        /// A URL on this machine where nothing listens.
        /// </summary>
        static string RefusedUrl => string.Format("http://127.0.0.1:{0}/api/call", FreePort());

        [Theory]
        [InlineData("")]
        [InlineData("{\"key\":\"cast_pcconfig_key\"}")]
        public void GetStringSendsTheQueryWithBasicInfoAndParsesTheReply(string jsonParam)
        {
            using (var server = new LocalServer(200, "{\"code\":1,\"data\":{\"limit\":5}}"))
            {
                var result = WebHelper.Shares.GetString(server.Url + "info/deviceconfig?q=abc", 20, jsonParam);

                var request = server.Single();
                Assert.Equal(jsonParam == "" ? "GET" : "POST", request.Method);
                Assert.Equal("/info/deviceconfig", request.Url.AbsolutePath);
                var query = System.Web.HttpUtility.ParseQueryString(request.Url.Query);
                Assert.Equal("abc", query["q"]);
                foreach (var key in new[] { "_t", "app_ver", "device_type", "app_channel", "lang", "version" })
                {
                    Assert.False(string.IsNullOrEmpty(query[key]), key);
                }
                if (jsonParam != "")
                {
                    Assert.Equal(jsonParam, Encoding.UTF8.GetString(request.Body));
                    Assert.StartsWith("application/json", request.Headers["Content-Type"]);
                }

                Assert.True(result.IsOk);
                Assert.Equal(5, result.JsonObject.GetObject("data").GetInt("limit"));
            }
        }

        [Fact]
        public void GetStringTakesTheServersErrorCodeWhenItAnswersCodeZero()
        {
            using (var server = new LocalServer(200, "{\"code\":0,\"error_code\":40010,\"msg\":\"no such key\"}"))
            {
                var result = WebHelper.Shares.GetString(server.Url + "info/deviceconfig");

                Assert.False(result.IsOk);
                Assert.Equal(40010, result.Code);
                Assert.Equal("no such key", result.Message);
            }
        }

        [Fact]
        public void PostDataSendsTheBodyWithItsContentType()
        {
            using (var server = new LocalServer(200, "1"))
            {
                var body = "events=a%3D1&name=O'Neil Zoë";
                var result = WebHelper.Shares.PostData(server.Url + "api/json/events", body, 20, 1, "application/x-www-form-urlencoded");

                var request = server.Single();
                Assert.Equal("POST", request.Method);
                Assert.Equal("/api/json/events", request.Url.AbsolutePath);
                Assert.Equal("application/x-www-form-urlencoded", request.Headers["Content-Type"]);
                Assert.Equal(body, Encoding.UTF8.GetString(request.Body));
                Assert.False(string.IsNullOrEmpty(System.Web.HttpUtility.ParseQueryString(request.Url.Query)["app_ver"]));

                Assert.True(result.IsOk);
                Assert.Equal("1", result.ToString());
            }
        }

        [Fact]
        public void PostStringForJsonSendsUtf8JsonAndReturnsTheReply()
        {
            using (var server = new LocalServer(200, "{\"code\":1}"))
            {
                var json = "{\"name\":\"Zoë\"}";
                var reply = WebHelper.Shares.PostStringForJson(server.Url + "stat/login", json, "SendLoginStat");

                var request = server.Single();
                Assert.Equal("POST", request.Method);
                Assert.Equal("application/json", request.Headers["Content-Type"]);
                Assert.Equal(Encoding.UTF8.GetByteCount(json).ToString(), request.Headers["Content-Length"]);
                Assert.Equal(json, Encoding.UTF8.GetString(request.Body));
                Assert.Equal("{\"code\":1}", reply);
            }
        }

        [Theory]
        [InlineData("get", 500, -500)]
        [InlineData("get", 0, -1004)]
        [InlineData("post", 503, -503)]
        [InlineData("post", 0, -1004)]
        public void AServerErrorOrARefusedConnectionReachesTheCallerAsErrorCode(string call, int status, int errorCode)
        {
            using (var server = new LocalServer(status == 0 ? 200 : status, "{\"code\":1}"))
            {
                var url = status == 0 ? RefusedUrl : server.Url + "api/call";
                var result = call == "get" ? WebHelper.Shares.GetString(url) : WebHelper.Shares.PostData(url, "a=1");

                Assert.False(result.IsOk);
                Assert.Equal(errorCode, result.ErrorCode);
                Assert.Equal(0, result.Code);
            }
        }

        [Theory]
        [InlineData(200, "1")]
        [InlineData(500, "500")]
        [InlineData(0, "")]
        public void PostToJiraUploadsTheLogArchiveAsMultipartAndReportsTheStatus(int status, string expected)
        {
            var zip = Path.Combine(TestHome.Path, "logs-" + Guid.NewGuid().ToString("N") + ".zip");
            var content = new byte[] { 0x50, 0x4b, 0x03, 0x04, 0x00, 0xff, 0x0d, 0x0a, 0x2d, 0x2d };
            File.WriteAllBytes(zip, content);
            using (var server = new LocalServer(status == 0 ? 200 : status, "{}"))
            {
                var url = status == 0 ? RefusedUrl : server.Url + "rest/api/2/issue/BUG-12/attachments";
                Assert.Equal(expected, WebHelper.Shares.PostToJira(url, zip, "btnUpload_Activated"));
                if (status == 0)
                {
                    return;
                }

                var request = server.Single();
                Assert.Equal("POST", request.Method);
                Assert.Equal("/rest/api/2/issue/BUG-12/attachments", request.Url.AbsolutePath);
                Assert.Equal("nocheck", request.Headers["X-Atlassian-Token"]);
                var contentType = request.Headers["Content-Type"];
                Assert.StartsWith("multipart/form-data; boundary=", contentType);
                var boundary = contentType.Substring("multipart/form-data; boundary=".Length);

                // One part named "file" carrying the archive's name and its bytes unchanged, then the closing delimiter.
                var body = Encoding.Latin1.GetString(request.Body);
                var headerEnd = body.IndexOf("\r\n\r\n", StringComparison.Ordinal) + 4;
                var header = body.Substring(0, headerEnd);
                Assert.Contains("--" + boundary + "\r\n", header);
                Assert.Contains("Content-Disposition: form-data; name=\"file\"; filename=\"" + Path.GetFileName(zip) + "\"", header);
                var closing = "\r\n--" + boundary + "--\r\n";
                Assert.EndsWith(closing, body);
                Assert.Equal(content, request.Body.AsSpan(headerEnd, request.Body.Length - headerEnd - closing.Length).ToArray());
            }
        }

        [Fact]
        public void DownloadFileForSyncReplacesTheFileOnlyWhenTheDownloadWorks()
        {
            var path = Path.Combine(TestHome.Path, "download-" + Guid.NewGuid().ToString("N") + ".zip");
            File.WriteAllText(path, "old");
            using (var server = new LocalServer(200, "new content"))
            {
                Assert.False(WebHelper.Shares.DownloadFileForSync(RefusedUrl, path));
                Assert.Equal("old", File.ReadAllText(path));

                Assert.True(WebHelper.Shares.DownloadFileForSync(server.Url + "res/pack.zip", path));
                Assert.Equal("new content", File.ReadAllText(path));
                Assert.Equal("/res/pack.zip", server.Single().Url.AbsolutePath);
            }
        }

        [Fact]
        public void DownloadFileForSyncKeepsTheFileWhenTheServerAnswersAnErrorPage()
        {
            var path = Path.Combine(TestHome.Path, "download-" + Guid.NewGuid().ToString("N") + ".zip");
            File.WriteAllText(path, "old");
            using (var server = new LocalServer(404, "<html>Not Found</html>"))
            {
                Assert.False(WebHelper.Shares.DownloadFileForSync(server.Url + "res/pack.zip", path));
                Assert.Equal("old", File.ReadAllText(path));
            }
        }

        [Fact]
        public void ACloudDownloadAnsweredWithAServerErrorFailsAndKeepsTheFile()
        {
            var path = Path.Combine(TestHome.Path, "cloud-" + Guid.NewGuid().ToString("N") + ".jpg");
            File.WriteAllText(path, "old");
            using (var server = new LocalServer(500, "<html>Server Error</html>"))
            {
                var task = new TaskInfo { IsDownload = true, FilePath = path, Url = server.Url + "files/photo.jpg", Status = TaskStatusEnum.Start };
                var ended = new System.Threading.ManualResetEventSlim();
                // As TaskAction starts a cloud download: a GET with the task's delegate.
                var connDelegate = new TBUrlConnectionDelegate(task);
                connDelegate.TaskUpdate += (t, e) => { if (t.Status != TaskStatusEnum.Start) ended.Set(); };
                var request = new Foundation.NSMutableUrlRequest { HttpMethod = "GET", Url = Foundation.NSUrl.FromString(task.Url) };
                var starter = new System.Threading.Thread(() => Foundation.NSUrlConnection.FromRequest(request, connDelegate));
                starter.Start();

                Assert.True(ended.Wait(10000), "the download did not end");
                Assert.Equal(TaskStatusEnum.Failed, task.Status);
                Assert.Equal("old", File.ReadAllText(path));
            }
        }
    }
}
