/*
 * Loads a sound from a file path into one AVAudioPlayer at construction and sets it to full
 * volume. Play and Stop pass straight through to that player.
 */
using Foundation;
using AVFoundation;
using SeldeVia;

namespace GarroVik
{
    public class AirAudioPlay : NSObject
    {
        private AVAudioPlayer _player;

        public AirAudioPlay(string soundFile)
        {
            var url = NSUrl.FromFilename(soundFile);

            _player = AVAudioPlayer.FromUrl(url);
            _player.Volume = 1.0f;
            // The handler is empty, so nothing happens here when playback reaches the end.
            _player.FinishedPlaying += delegate
            {
            };
        }

        /// <summary>
        /// Start playing sound
        /// </summary>
        public void Play()
        {
            _player.Play();
        }

        /// <summary>
        /// Stop playing sound
        /// </summary>
        public void Stop()
        {
            _player.Stop();
        }

        public void Dispose()
        { 
        }
    }
}
