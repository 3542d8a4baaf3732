// Stand-in of the product's cloud service (*.devicehub.example): the program that runs it on this machine.
// Arguments: [port, default 8790] [data folder, default ~/.local/share/GarroVikCloud]. It prints the http_proxy to give
// the program, which must also have its test-server marker (debug.dll in its documents folder) so its URLs are http.
using System;
using System.IO;
using System.Threading;

namespace Cloud
{
	static class Program
	{
		static void Main (string [] args)
		{
			var port = args.Length > 0 ? int.Parse (args [0]) : 8790;
			var data = args.Length > 1 ? args [1] : Path.Combine (Environment.GetFolderPath (Environment.SpecialFolder.LocalApplicationData), "GarroVikCloud");
			var server = new CloudServer (new CloudState (data), port);
			server.Start ();
			Console.WriteLine ("GarroVik cloud stand-in on port {0}, data in {1}", port, server.State.DataFolder);
			Console.WriteLine ("http_proxy=http://127.0.0.1:{0} no_proxy=127.0.0.1,localhost", port);
			Thread.Sleep (Timeout.Infinite);
		}
	}
}
