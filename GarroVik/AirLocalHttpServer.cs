/*
 * Serves one JSON endpoint on the fixed localhost prefix in Address. A GET to /check answers code
 * 1 when the accountId query value equals the signed-in AirSocket user's AccountId and code 0
 * otherwise; every other request gets an invalid_request body. Start sets a flag and runs
 * StartListen on a ThreadManager thread. StartListen creates HttpListener objects until one
 * starts, with growing delays between tries, then handles requests one at a time. It drops a
 * listener when Stop clears the flag or a request throws.
 */
using SeldeVia;
using System;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Web;
using static GarroVik.ThreadManager;

namespace GarroVik
{
    public static class AirLocalHttpServer
    {
        /// <summary>
        /// Also serves as the lock object in Start.
        /// </summary>
        private const string Address = @"http://localhost:28006/";

        /// <summary>
        /// True between Start and Stop; StartListen polls it before each listener attempt and
        /// before each request.
        /// </summary>
        private static bool started = false;

        public static void Start()
        {
            // The lock makes the check-and-set atomic, so concurrent Start calls launch one listen
            // thread.
            lock (Address)
            {
                if (!started)
                {
                    started = true;
                    ThreadStartListen();
                }
            }
        }

        public static void Stop()
        {
            // The listener is not stopped here: StartListen sees the flag only when AwaitRequest
            // returns, so the port stays bound until one more request has been served.
            started = false;
        }

        private static void ThreadStartListen()
        {
            Shares.Start("AirLocalHttpServer.ThreadStartListen",
                StartListen,
                null,
                ThreadPriority.Normal);
        }

        private static void StartListen()
        {
            try
            {
                // Delay in milliseconds before each attempt to create a listener.
                int nRetrySeconds = 1000;

                while (true)
                {
                    if (!started)
                    {
                        break;
                    }

                    // The delay also runs before the first attempt, so the server is listening no
                    // sooner than one second after Start.
                    Thread.Sleep(nRetrySeconds);

                    HttpListener listener = new HttpListener();
                    listener.Prefixes.Add(Address);
                    try
                    {
                        listener.Start();
                    }
                    catch (Exception)
                    {
                        // 失败，循环倍增等待
                        nRetrySeconds = Math.Min(16000, nRetrySeconds * 2);

                        continue;
                    }

                    // 复位等待重试时间
                    nRetrySeconds = 1000;

                    while (true)
                    {
                        try
                        {
                            if (!started)
                            {
                                listener.Stop();

                                break;
                            }

                            AwaitRequest(listener);
                        }
                        catch (Exception e)
                        {
                            Log.Warning(e, "AirLocalHttpServer.StartListen.AwaitRequest");
                            // A new listener is created by the outer loop after the retry delay.
                            listener.Stop();

                            break; // reset listener
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.Warning(e, "AirLocalHttpServer.StartListen");
            }
        }

        /// <summary>
        /// Blocks for one request and answers it. It logs and swallows its own exceptions so a bad
        /// request does not end the serving loop.
        /// </summary>
        private static void AwaitRequest(HttpListener listener)
        {
            try
            {
                if (listener == null || !listener.IsListening)
                {
                    Console.WriteLine("AwaitRequest listener not islistening!");
                    return;
                }

                HttpListenerContext context = listener.GetContext();
                if (context == null)
                {
                    Console.WriteLine("AwaitRequest context is null!");
                    return;
                }

                HttpListenerRequest request = context.Request;
                if (request == null)
                {
                    Console.WriteLine("AwaitRequest request is null!");
                    return;
                }

                HttpListenerResponse response = context.Response;
                if (response != null &&
                    request.HttpMethod == "GET" &&
                    request.Url.AbsolutePath == "/check")
                {
                    NameValueCollection queryParams = HttpUtility.ParseQueryString(request.Url.Query);
                    // Get returns null when accountId is absent; Equals(null) is then false, which
                    // yields code 0.
                    string accountId = queryParams.Get("accountId");
                    int code = 1;
                    // E.g. a user with AccountId "42" and ?accountId=42 gives code 1; with no
                    // user, or with ?accountId=43, the code is 0.
                    if (AirSocket.Shares.User == null ||
                        !AirSocket.Shares.User.AccountId.Equals(accountId))
                    {
                        code = 0;
                    }
                    var body = new JsonObject
                    {
                        { "code", code}
                    };
                    SendResponse(response, body);
                }
                else
                {
                    // Covers non-GET methods and every path other than /check.
                    Send404(response);
                }
            }
            catch (Exception e)
            {
                Log.Warning(e, "AirLocalHttpServer.AwaitRequest");
            }
        }

        /// <summary>
        /// The length is taken from the UTF-8 byte count rather than the string length, which
        /// matters for non-ASCII text. Closing the stream and then the response completes the
        /// request.
        /// </summary>
        private static void SendResponse(HttpListenerResponse response, JsonObject body)
        {
            byte[] buffer = Encoding.UTF8.GetBytes(JsonParser.SaveString(body));
            response.ContentLength64 = buffer.Length;
            response.ContentType = "application/json";

            response.OutputStream.Write(buffer, 0, buffer.Length);

            response.OutputStream.Close();

            response.Close();
        }

        /// <summary>
        /// Sends the invalid_request body through SendResponse; no status code is set here.
        /// </summary>
        private static void Send404(HttpListenerResponse response)
        {
            var body = new JsonObject
            {
                {"type", "invalid_request" }
            };

            SendResponse(response, body);
        }

        private static void kill(string name)
        {
            // Terminates every process with the given name except the current one; a failure on
            // one process is logged and the loop continues.
            Process current = Process.GetCurrentProcess();
            foreach (Process process in Process.GetProcessesByName(name))
            {
                if (process.Id != current.Id)
                {
                    try
                    {
                        process.Kill();
                    }
                    catch (Exception e)
                    {
                        Log.Warning(e, "AirLocalHttpServer.kill");
                    }
                }
            }
        }


    }
}
