using Foundation;
using System;
using AppKit;

namespace GarroVik
{
	[Register("MainWindow")]
	public partial class MainWindow : tbNSWindow
	{
		#region Constructors

		/// <summary>
		/// Every construction path, managed, native handle or XIB, runs Initialize so shared setup
		/// belongs there.
		/// </summary>
		public MainWindow()
		{
			Initialize();
		}

		// Called when created from unmanaged code
		public MainWindow(IntPtr handle) : base(handle)
		{
			Initialize();
		}

		// Called when created directly from a XIB file
		[Export("initWithCoder:")]
		public MainWindow(NSCoder coder) : base(coder)
		{
			Initialize();
		}

		// Shared initialization code
		void Initialize()
		{
		}

		#endregion
	}
}
