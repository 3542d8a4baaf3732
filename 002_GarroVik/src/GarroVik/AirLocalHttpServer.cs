/*
 * Runs a small local HTTP endpoint on a background thread that answers one query: whether a given
 * account id matches the signed-in user. Start sets a shared running flag and launches the worker
 * thread once, and Stop clears the flag that both worker loops check. The worker keeps trying to
 * bind an HttpListener to AirPageManager.Shares.LocalServer, waiting longer after each failure.
 * Once bound, it serves requests one at a time until an error or Stop, and after an error it
 * rebuilds the listener.
 */
using System;
using System.Web;
using System.Net;
using System.Text;
using System.Threading;
using SeldeVia;

namespace GarroVik
{
	public static class AirLocalHttpServer
	{
		/// <summary>
		/// Read and written by Start, Stop and the worker loops; it is the only stop signal the
		/// worker has.
		/// </summary>
		private static bool m_blnIsRunning;

		public static void Start()
		{
			// The lock makes the check-and-set atomic, so concurrent Start calls launch only one
			// worker.
			lock (AirPageManager.Shares.LocalServer)
			{
				if (!m_blnIsRunning)
				{
					m_blnIsRunning = true;

					StartWatch();
				}
			}
		}

		public static void Stop()
		{
			// Only clears the flag; the worker ends once its current wait or request finishes and
			// a loop rechecks it.
			m_blnIsRunning = false;
		}

		private static void StartWatch()
		{
            ThreadManager.Shares.Start("AirLocalHttpServer", LocalServerThread, null, ThreadPriority.Normal);
		}

		private static void LocalServerThread()
        {
            try
            {
                // Wait before each bind attempt: 1000 ms, doubling after each failed Start up to
                // 16000 ms (1000, 2000, 4000, 8000, 16000, 16000...), and back to 1000 ms after a
                // successful Start.
                int nInterval = 1000;

                while (m_blnIsRunning)
                {
                    Thread.Sleep(nInterval);

                    // A new listener is created on every pass, since after an error the previous
                    // one has been stopped.
                    HttpListener listener = new HttpListener();

                    listener.Prefixes.Add(AirPageManager.Shares.LocalServer);

                    try
                    {
                        listener.Start();
                    }
                    catch (Exception)
                    {
                        nInterval = Math.Min(nInterval * 2, 16000);
                        continue;
                    }

                    nInterval = 1000;

                    while (m_blnIsRunning)
                    {
                        try
                        {
                            if (!m_blnIsRunning)
                                break;
                            
                            ProcessRequest(listener);
                        }
                        catch (Exception ex)
                        {
                            // An exception here stops this listener and returns to the outer loop,
                            // which waits and binds again.
                            Log.Warning(ex, "try-catch");
                            listener.Stop();
                            break;
                        }
                    }

                    // Stop ended the loop; the listener is stopped so a later Start can bind again.
                    if (!m_blnIsRunning)
                        listener.Stop();
                }

            }
            catch (Exception ex)
            {
                Log.Warning(ex, "try-catch");
            }
        }

		private static void ProcessRequest(HttpListener listener)
		{
            try
            {
                if (listener != null && listener.IsListening)
                {
                    // GetContext blocks until a request arrives, so requests are handled one at a
                    // time on this thread.
                    HttpListenerContext context = listener.GetContext();
					if (context == null)
					{
                        Console.WriteLine("Lost context");
						return;
					}

                    HttpListenerRequest request = context.Request;
					if (request == null)
					{
                        Console.WriteLine("Lost request");
                        return;
					}

                    HttpListenerResponse response = context.Response;

					// Only a GET to the activate-app path gets a code; every other request,
					// including other methods on that path, gets the "NOT FIND" body.
					if (response != null && request.HttpMethod == "GET" && request.Url.AbsolutePath == AirPageManager.Shares.LocalServer_Automation_ActivateApp)
					{
						string id = HttpUtility.ParseQueryString(request.Url.Query).Get("id");
						int isMatched = 1;

						// code is 1 only when a user is signed in and its AccountId equals the
						// "id" query value; no user, or a different id, gives 0.
						if (AirSocket.Shares.User == null || !AirSocket.Shares.User.AccountId.Equals(id))
						{
							isMatched = 0;
						}

						JsonObject jObject = new JsonObject()
						{
							{ "code", isMatched }
						};
						Output(response, jObject);
						return;
					}

					OutputError(response);
                }
                else
                {
                    Console.WriteLine("Lost listener");
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "try-catch");
            }
        }

		/// <summary>
		/// Sets the length before writing, then closes the stream and the response, so each request
		/// gets one complete JSON body.
		/// </summary>
		private static void Output(HttpListenerResponse response, JsonObject jObject)
        {
			byte[] b = Encoding.UTF8.GetBytes(JsonParser.SaveString(jObject));
			response.ContentLength64 = b.Length;
			response.ContentType = "application/json;charset=UTF-8";
			response.OutputStream.Write(b, 0, b.Length);
			response.OutputStream.Close();
			response.Close();
		}

		private static void OutputError(HttpListenerResponse response)
		{
			JsonObject jObject = new JsonObject()
			{
				{ "content", "NOT FIND" }
			};
			Output(response, jObject);
		}
	}

}
