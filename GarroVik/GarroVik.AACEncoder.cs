/*
 * Captures microphone audio through an AVCaptureSession and prepares an AAC encoder for it. The
 * constructor wires the default audio device into the session. It attaches an audio data output
 * whose delegate forwards each sample buffer to ReceieveAudio on a serial dispatch queue, then
 * starts the session. ConfigureEncoderWithSampleBuffer derives an AAC-LC output format from a
 * buffer's input format, picks the Apple software AAC encoder and creates an AudioConverter at the
 * configured bitrate. ReceieveAudio logs each incoming buffer and disposes it.
 */
using System;
using System.Runtime.InteropServices;

using Foundation;
using AVFoundation;
using CoreMedia;
using System.Linq;
using CoreFoundation;
using System.Collections.Concurrent;
using AudioToolbox;

namespace GarroVik
{
    public class CaptureAudioDelegate : AVCaptureAudioDataOutputSampleBufferDelegate
    {
        /// <summary>
        /// Receives every sample buffer the output delivers, on the queue passed to
        /// SetSampleBufferDelegateQueue.
        /// </summary>
        private readonly Action<AVCaptureOutput, CMSampleBuffer, AVCaptureConnection> Callback;

        public CaptureAudioDelegate(Action<AVCaptureOutput, CMSampleBuffer,
            AVCaptureConnection> callback)
        {
            Callback = callback;
        }

        public override void DidOutputSampleBuffer(AVCaptureOutput captureOutput, CMSampleBuffer sampleBuffer, AVCaptureConnection connection)
        {
            // Runs on the capture queue; the callback takes over the buffer and is responsible for
            // disposing it.
            Callback(captureOutput, sampleBuffer, connection);
        }
    }

    public class AACEncoder
    {

        AVCaptureSession _captureSession;
        /// <summary>
        /// Bits per second; a value of 0 leaves the converter's default bitrate in place.
        /// </summary>
        uint _bitrate;
        int _packetsPerBuffer;

        DispatchQueue _captureQueue;
        /// <summary>
        /// Kept in a field so the delegate object stays referenced for as long as the encoder
        /// exists.
        /// </summary>
        CaptureAudioDelegate _captureAudioDelegate;

        AudioConverter _converter;


        [DllImport("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation", EntryPoint = "CFRelease")]
        internal static extern void CFRelease(IntPtr p0);

        [DllImport("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation", EntryPoint = "CFRetain")]
        internal static extern IntPtr CFRetain(IntPtr p0);



        public AACEncoder()
        {
            _bitrate = 64000;
            _packetsPerBuffer = 2048;

            // Create the session
            _captureSession = new AVCaptureSession();

            // Create a device input and attach it to the session
            var input = new AVCaptureDeviceInput(AVCaptureDevice.DefaultDeviceWithMediaType(AVMediaType.Audio), out NSError error);

            // If the session rejects the input it is simply not added, and the session still
            // starts.
            if (_captureSession.CanAddInput(input))
                _captureSession.AddInput(input);

            // Create a new audio data output
            _captureQueue = new DispatchQueue("audio capture queue", false);
            var audioOutput = new AVCaptureAudioDataOutput();
            _captureAudioDelegate = new CaptureAudioDelegate(ReceieveAudio);
            audioOutput.SetSampleBufferDelegateQueue(_captureAudioDelegate, _captureQueue);

            if (_captureSession.CanAddOutput(audioOutput))
                _captureSession.AddOutput(audioOutput);

            // Start pumping data
            _captureSession.StartRunning();
        }

        private void ConfigureEncoderWithSampleBuffer(CMSampleBuffer sampleBuffer)
        {
            // Value throws InvalidOperationException when the buffer's format description carries
            // no stream description.
            var inAudioStreamBasicDescription = sampleBuffer.GetAudioFormatDescription().AudioStreamBasicDescription.Value;

            // Only sample rate, format, object type and channel count are set; GetFormatInfo fills
            // in the remaining fields, such as frames per packet.
            var outAudioStreamBasicDescription = new AudioStreamBasicDescription
            {
                SampleRate = inAudioStreamBasicDescription.SampleRate,
                Format = AudioFormatType.MPEG4AAC,
                FormatFlags = (AudioFormatFlags)MPEG4ObjectID.AacLc,
                ChannelsPerFrame = inAudioStreamBasicDescription.ChannelsPerFrame
            };

            AudioStreamBasicDescription.GetFormatInfo(ref outAudioStreamBasicDescription);
            // Find some suitable encoder class description for the output
            var classDescriptions = AudioFormatAvailability.GetEncoders(AudioFormatType.MPEG4AAC);
            // If no Apple software encoder is listed, FirstOrDefault yields a default-valued class
            // description.
            var classDescription = classDescriptions.FirstOrDefault(i => i.Manufacturer == AudioCodecManufacturer.AppleSoftware);

            _converter = AudioConverter.Create(inAudioStreamBasicDescription, outAudioStreamBasicDescription, new AudioClassDescription[] { classDescription });
            // A null converter means the input/output formats or class description were rejected.
            if (_converter == null)
                throw new InvalidOperationException("could not create the audio converter");

            if (_bitrate != 0)
                _converter.EncodeBitRate = _bitrate;
        }

        void ReceieveAudio(AVCaptureOutput captureOutput, CMSampleBuffer sampleBuffer, AVCaptureConnection connection)
        {

            // Prints the buffer's description for each delivery.
            Console.WriteLine("--->>>>>>>> {0}", sampleBuffer);
            try
            {
            }
            finally
            {
                // Disposing in finally releases the native buffer even if processing throws, so
                // nothing may use sampleBuffer afterwards.
                sampleBuffer.Dispose();
            }
        }
    }
}
