/*
 * Runs the Cocoa application loop. If startup or the loop throws, it logs the exception and
 * appends a crash record with the time, software version and full exception text to a file in the
 * document folder.
 */
using System;
using System.IO;
using AppKit;
using Foundation;
using static SeldeVia.Common;
using static SeldeVia.Folder;

namespace GarroVik
{
	class MainClass
	{
		static void Main (string[] args)
		{
            try
            {
				NSApplication.Init();
				NSApplication.Main(args);
			}
			catch (Exception ex)
            {
				Log.Fatal(ex, nameof(MainClass.Main));

				try
				{
					// The file is opened for appending, so earlier crash records are kept.
					using (var sw = new StreamWriter(Path.Combine(DocumentFolder, "Crashed.dat"), true))
					{
						sw.WriteLine($"-- Time:{DateTime.Now.ToString()}, Ver:{GetSoftVersion()} --");
						sw.WriteLine($"Function Name: {nameof(Main)}");
						sw.WriteLine(ex.ToString());
						sw.WriteLine();
						sw.Flush();
					}
				}
				catch
				{
                }
            }
		}
	}
}
