/*
 * Plays one TaskInfo audio file at a time through a single shared instance reached via
 * ShareInstance, and reports progress through the StartPlay, FinishedPlay and StopPlay handlers.
 * Play first stops any existing player and raises StopPlay for the previous Current task. It then
 * either reports FinishedPlay at once when the file is missing, or records the task as Current,
 * raises StartPlay and starts a new AVAudioPlayer whose completion raises FinishedPlay. Device,
 * Current and IsAutoPlay expose the state left by the most recent Play call.
 */
using System;
using System.IO;
using SeldeVia;
using AVFoundation;
using Foundation;

namespace GarroVik {
    public class AirAudioPlayTask:NSObject {
        public EventHandler<TaskInfo> StartPlay;
        public EventHandler<TaskInfo> FinishedPlay;
        public EventHandler<TaskInfo> StopPlay;

        AVAudioPlayer _avAudioPlayer;
        string _Device = "";
        bool _IsAutoPlay = false;
        TaskInfo _Current;
        static AirAudioPlayTask _instance;

        public static AirAudioPlayTask ShareInstance {
            get {
                if(_instance == null) {
                    _instance=new AirAudioPlayTask();
                }
                return _instance;
            }
        }

        public void Play(TaskInfo task, bool autoPlay) {
            // Device and IsAutoPlay are updated before the file check, so they reflect this task
            // even when its file is missing and nothing plays.
            _Device=task.Device.DeviceID;
            _IsAutoPlay = autoPlay;
            //暂停当前音频播放，避免音频重叠
            Stop(_Current);
            if(!File.Exists(task.FilePath)) {
                // A missing file is reported as finished, not as an error, and Current still holds
                // the previous task.
                FinishPlay(task, autoPlay);
                return;
            }

            _Current = task;
            StartPlay?.Invoke(this, task);
            //读取文件并且播放
            NSUrl url = NSUrl.FromFilename(task.FilePath);
            // Each call creates a fresh player, replacing the field, so Stop only reaches the
            // player from the latest Play.
            _avAudioPlayer = AVAudioPlayer.FromUrl(url);
            _avAudioPlayer.Play();

            _avAudioPlayer.FinishedPlaying += (sender, e) => {
                //播放完毕
                FinishPlay(task, autoPlay);
            };
        }

        /// <summary>
        /// 播放任务结束
        /// </summary>
        void FinishPlay(TaskInfo task, bool autoPlay) {
            FinishedPlay?.Invoke(this, task);
        }

        /// <summary>
        /// 是否是从消息红点播放的音频
        /// </summary>
        public bool IsAutoPlay {
            get { return _IsAutoPlay; }
        }

        /// <summary>
        /// 停止音频播放
        /// </summary>
        /// <param name="deviceId">设备Id</param>
        public void Stop(string deviceId) {
            // Returns early only when deviceId.IsEmpty() is true. Otherwise the id is not compared
            // with Device, and whatever is playing is stopped.
            if(deviceId.IsEmpty()) { return; }
            if(_avAudioPlayer!=null) {
                //停止上一次音频播放
                _avAudioPlayer.Stop();
            }
            if(_Current!=null) {
                StopPlay?.Invoke(this, _Current);
            }
        }
        /// <summary>
        /// 停止音频播放
        /// </summary>
        /// <param name="task">音频任务</param>
        public void Stop(TaskInfo task) {
            if(_avAudioPlayer!=null) {
                //停止上一次音频播放
                _avAudioPlayer.Stop();
            }
            // StopPlay is raised for the task passed in, which need not be the task that was
            // actually playing.
            if(task!=null) {
                StopPlay?.Invoke(this, task);
            }
        }

        /// <summary>
        /// 正在播放的音频设备Id
        /// </summary>
        public string Device {
            get { return _Device; }
        }
        /// <summary>
        /// 正在播放的音频任务
        /// </summary>
        public TaskInfo Current {
            get { return _Current; }
        }
    }
}
