/*
 * Wraps one AVAudioPlayer built from a local file path when constructed, with volume at full. Play
 * and Stop pass straight to that player, so each instance only ever plays the one file.
 */
using System;
using AVFoundation;
using Foundation;

namespace GarroVik {
    public class AirAudioPlay:NSObject {

        AVAudioPlayer _avAudioPlayer;

        public AirAudioPlay(String soundFile) {
            NSUrl url = NSUrl.FromFilename(soundFile);
            _avAudioPlayer = AVAudioPlayer.FromUrl(url);
            // AVAudioPlayer volume runs from 0.0 to 1.0, so 1.0 is its loudest setting.
            _avAudioPlayer.Volume=1.0f;
            /* 侦听AVAudioPlayer对象的播放声音完成后处理的事件 */
            _avAudioPlayer.FinishedPlaying += (sender, e) => {
            };
        }
        public void Play() {
            _avAudioPlayer.Play();
        }
        /// <summary>
        /// 停止
        /// </summary>
        public void Stop() {
            _avAudioPlayer.Stop();
        }
        /// <summary>
        /// 释放
        /// </summary>
        public void Dispose() {
        }
    }
}
