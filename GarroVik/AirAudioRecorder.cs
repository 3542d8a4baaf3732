/*
 * Sets up an AVAudioRecorder when constructed. The recorder writes stereo 44.1 kHz AAC at high
 * quality to a new .m4a file in the temp folder, named from the current Unix time in milliseconds,
 * and is prepared for recording. If creation reports an error, a warning is logged and preparation
 * is skipped. BeginRecord, PauseRecord and StopRecord forward to the recorder and do nothing when
 * it is null.
 */
using System;
using SeldeVia;
using AudioToolbox;
using AVFoundation;
using Foundation;
using Serilog;

namespace GarroVik {
    public class AirAudioRecorder : NSObject {
        AVAudioRecorder _avAudioRecorder;
        /// <summary>
        /// 完成录制音频触发
        /// </summary>
        public EventHandler<AVStatusEventArgs> FinishedRecording;

        public AirAudioRecorder() {
            // For a timestamp of 123456 the path is TempFolder/rec_123456.m4a. Two recorders
            // created in the same millisecond get the same file name.
            NSUrl url =NSUrl.FromFilename(System.IO.Path.Combine(Folder.TempFolder,string.Format("rec_{0}.{1}",DateTimeHelper.CurrentUnixMilliseconds.ToString(), "m4a")));

            AudioSettings audioSettings =new AudioSettings() {
                Format = AudioFormatType.MPEG4AAC,
                SampleRate =44100,
                NumberChannels=2,
                AudioQuality=AVAudioQuality.High,
            };

            _avAudioRecorder=AVAudioRecorder.Create(url,audioSettings,out NSError error);
            if(error!=null) {
                Log.Warning(string.Format("初始化系统录音录音工具失败:{0}",error.ToString()),"AudioRecord");
                // Returning here skips PrepareToRecord, so a later BeginRecord acts on whatever
                // object Create returned.
                return;
            }
            //开始准备录音事宜
            if (_avAudioRecorder.PrepareToRecord())
            {
                Console.WriteLine("ok");
            }

        }
        /// <summary>
        /// 开始录音
        /// </summary>
        public void BeginRecord() {
            // The null check lets these methods be called safely even when construction produced
            // no recorder.
            if(_avAudioRecorder!=null) {
                _avAudioRecorder.Record();
            }
        }
        /// <summary>
        /// 暂停当前录音
        /// </summary>
        public void PauseRecord() {
            if(_avAudioRecorder!=null) {
                _avAudioRecorder.Pause();
            }
        }
        /// <summary>
        /// 停止录音
        /// </summary>
        public void StopRecord() {
            if(_avAudioRecorder!=null) {
                _avAudioRecorder.Stop();
            }
        }
    }
}
