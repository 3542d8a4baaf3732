// Stand-in for the macOS AVFoundation framework: the capture outputs, their sample-buffer delegates and AVCaptureConnection, holding only the members this program calls.
// An output keeps its settings; with no device, no buffer is ever delivered.
using System;
using CoreFoundation;
using CoreMedia;
using Foundation;

namespace AVFoundation
{
	public class AVCaptureConnection : NSObject
	{
	}

	public class AVCaptureOutput : NSObject
	{
	}

	public class AVCaptureVideoDataOutput : AVCaptureOutput
	{
		public bool AlwaysDiscardsLateVideoFrames { get; set; } = true;
		public NSDictionary WeakVideoSettings { get; set; }

		public void SetSampleBufferDelegateQueue (AVCaptureVideoDataOutputSampleBufferDelegate sampleBufferDelegate, DispatchQueue sampleBufferCallbackQueue) { }
	}

	public class AVCaptureAudioDataOutput : AVCaptureOutput
	{
		public AudioSettings AudioSettings { get; set; }

		public void SetSampleBufferDelegateQueue (AVCaptureAudioDataOutputSampleBufferDelegate sampleBufferDelegate, DispatchQueue sampleBufferCallbackQueue) { }
	}

	public class AVCaptureVideoDataOutputSampleBufferDelegate : NSObject
	{
		public AVCaptureVideoDataOutputSampleBufferDelegate () { }
		protected AVCaptureVideoDataOutputSampleBufferDelegate (NSObjectFlag t) : base (t) { }
		protected internal AVCaptureVideoDataOutputSampleBufferDelegate (IntPtr handle) : base (handle) { }

		public virtual void DidOutputSampleBuffer (AVCaptureOutput captureOutput, CMSampleBuffer sampleBuffer, AVCaptureConnection connection) { }
		public virtual void DidDropSampleBuffer (AVCaptureOutput captureOutput, CMSampleBuffer sampleBuffer, AVCaptureConnection connection) { }
	}

	public class AVCaptureAudioDataOutputSampleBufferDelegate : NSObject
	{
		public AVCaptureAudioDataOutputSampleBufferDelegate () { }
		protected AVCaptureAudioDataOutputSampleBufferDelegate (NSObjectFlag t) : base (t) { }
		protected internal AVCaptureAudioDataOutputSampleBufferDelegate (IntPtr handle) : base (handle) { }

		public virtual void DidOutputSampleBuffer (AVCaptureOutput captureOutput, CMSampleBuffer sampleBuffer, AVCaptureConnection connection) { }
		public virtual void DidDropSampleBuffer (AVCaptureOutput captureOutput, CMSampleBuffer sampleBuffer, AVCaptureConnection connection) { }
	}
}
