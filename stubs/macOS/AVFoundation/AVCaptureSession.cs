// Stand-in for the macOS AVFoundation framework: AVCaptureSession, holding only the members this program calls.
// A session keeps its preset, inputs and outputs; running it captures nothing, as no device is here.
using System;
using System.Collections.Generic;
using Foundation;

namespace AVFoundation
{
	public class AVCaptureSession : NSObject
	{
		public static readonly NSString PresetLow = new NSString ("AVCaptureSessionPresetLow");
		public static readonly NSString PresetMedium = new NSString ("AVCaptureSessionPresetMedium");
		public static readonly NSString PresetHigh = new NSString ("AVCaptureSessionPresetHigh");

		readonly List<AVCaptureInput> inputs = new List<AVCaptureInput> ();
		readonly List<AVCaptureOutput> outputs = new List<AVCaptureOutput> ();
		NSString sessionPreset = PresetHigh;

		public NSString SessionPreset {
			get => sessionPreset;
			set {
				if (!CanSetSessionPreset (value))
					throw new ArgumentException ("The preset is not one a session takes.", nameof (value));
				sessionPreset = value;
			}
		}

		public bool CanSetSessionPreset (NSString preset) =>
			preset != null && (preset.ToString () == PresetLow.ToString () || preset.ToString () == PresetMedium.ToString () || preset.ToString () == PresetHigh.ToString ());

		public bool CanAddInput (AVCaptureInput input) => input != null && !inputs.Contains (input);
		public void AddInput (AVCaptureInput input)
		{
			if (CanAddInput (input))
				inputs.Add (input);
		}

		public bool CanAddOutput (AVCaptureOutput output) => output != null && !outputs.Contains (output);
		public void AddOutput (AVCaptureOutput output)
		{
			if (CanAddOutput (output))
				outputs.Add (output);
		}

		public void BeginConfiguration () { }
		public void CommitConfiguration () { }

		public void StartRunning () { }
		public void StopRunning () { }
	}
}
