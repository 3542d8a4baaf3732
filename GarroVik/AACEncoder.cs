using System;
using System.Linq;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using AVFoundation;
using Foundation;
using CoreFoundation;
using CoreMedia;
using AudioToolbox;
using ObjCRuntime;

namespace GarroVik
{
    /// <summary>
    /// The AAC encoder.
    /// </summary>
    public class AACEncoder
    {
        #region Properties
        AVCaptureSession AvCaptureSession;
        /// <summary>
        /// Audio encoding bitrate
        /// </summary>
        uint Bitrate;
        /// <summary>
        /// Buffer Length
        /// </summary>
        int aacBufferSize;
        DispatchQueue audioQueue;
        CaptureAudioDelegate captureAudioDelegate;
        AudioConverter audioConverter;
        #endregion

        #region Cotr
        /// <summary>
        /// Initial AAC encoder.
        /// </summary>
        public AACEncoder()
        {
            // 64000 bits per second, that is 64 kbps. SetupAACEncoderFromSampleBuffer skips
            // applying the bitrate when it is 0.
            Bitrate = 64000;
            aacBufferSize = 1024 * 2;

            AvCaptureSession = new AVCaptureSession();
            NSError error;
            var audioInput = new AVCaptureDeviceInput(AVCaptureDevice.DefaultDeviceWithMediaType(AVMediaType.Audio), out error);
            if (AvCaptureSession.CanAddInput(audioInput))
            {
                AvCaptureSession.AddInput(audioInput);
            }

            // A serial queue (the second argument is false, so not concurrent), so capture
            // callbacks arrive one at a time in order.
            audioQueue = new DispatchQueue("Audio.Capture.Queue", false);
            var audioOutput = new AVCaptureAudioDataOutput();
            // The delegate is held in a field to keep it referenced for as long as the capture
            // output uses it.
            captureAudioDelegate = new CaptureAudioDelegate(Encode);
            audioOutput.SetSampleBufferDelegateQueue(captureAudioDelegate, audioQueue);

            if (AvCaptureSession.CanAddOutput(audioOutput))
            {
                AvCaptureSession.AddOutput(audioOutput);
            }

            AvCaptureSession.StartRunning();
        }
        #endregion

        #region Init AAC Encoder
        /// <summary>
        /// Setups the AAC encoder from CMSampleBuffer.
        /// </summary>
        /// <param name="sampleBuffer">Sample buffer.</param>
        void SetupAACEncoderFromSampleBuffer(CMSampleBuffer sampleBuffer)
        {
            // The encoder output copies the captured sample rate and channel count. Only the codec
            // changes, to AAC LC.
            var inAudioStreamBasicDescription = sampleBuffer.GetAudioFormatDescription().AudioStreamBasicDescription.Value;

            var outAudioStreamBasicDescription = new AudioStreamBasicDescription
            {
                SampleRate = inAudioStreamBasicDescription.SampleRate, // set up the same sample rate
                Format = AudioFormatType.MPEG4AAC, // specify the encoding format
                FormatFlags = (AudioFormatFlags)MPEG4ObjectID.AacLc, // AAC LC object type
                ChannelsPerFrame = inAudioStreamBasicDescription.ChannelsPerFrame
            };

            // Lets the system fill in the remaining AAC fields, such as frames per packet, that
            // were left unset above.
            AudioStreamBasicDescription.GetFormatInfo(ref outAudioStreamBasicDescription);

            var targetDescription =
                AudioFormatAvailability.GetEncoders(AudioFormatType.MPEG4AAC).FirstOrDefault(a => a.Manufacturer == AudioCodecManufacturer.AppleSoftware);

            audioConverter = AudioConverter.Create(inAudioStreamBasicDescription, outAudioStreamBasicDescription, new[] { targetDescription });
            if (audioConverter == null)
                throw new InvalidOperationException("Could not create audioConverter");
            if (Bitrate != 0)
                audioConverter.EncodeBitRate = Bitrate;
        }

        #endregion

        #region Encoder
        /// <summary>
        /// 音频采集回调
        /// </summary>
        /// <param name="captureOutput">音频输出</param>
        /// <param name="sampleBuffer">采样数据</param>
        /// <param name="connection">Connection.</param>
        void Encode(AVCaptureOutput captureOutput, CMSampleBuffer sampleBuffer, AVCaptureConnection connection)
        {
            Console.WriteLine("sampleBuffer.Duration:{0}", sampleBuffer);
            try
            {
                
            }
            finally
            {
                // Disposes the sample buffer once per callback, even if the encode body
                // throws.
                sampleBuffer.Dispose();
            }
        }
        #endregion
        [DllImport(Constants.CoreFoundationLibrary, EntryPoint = "CFRelease")]
        internal static extern void CFRelease(IntPtr obj);
        [DllImport(Constants.CoreFoundationLibrary, EntryPoint = "CFRetain")]
        internal static extern IntPtr CFRetain(IntPtr obj);
    }
    /// <summary>
    /// Capture audio delegate.
    /// </summary>
    public class CaptureAudioDelegate : AVCaptureAudioDataOutputSampleBufferDelegate
    {
        Action<AVCaptureOutput, CMSampleBuffer, AVCaptureConnection> Callback { get; }

        public CaptureAudioDelegate(Action<AVCaptureOutput, CMSampleBuffer, AVCaptureConnection> callback)
        {
            Callback = callback;
        }

        public override void DidOutputSampleBuffer(AVCaptureOutput captureOutput, CMSampleBuffer sampleBuffer, AVCaptureConnection connection)
        {
            Callback(captureOutput, sampleBuffer, connection);
        }
    }
}
