/*
 * Tracks a live session's settings and counters, and keeps a per-second elapsed-time count for it.
 * LivingStream holds room, credential and limit values as plain settable properties. It also holds
 * a lazily created list of LivingViewer entries, each of which records when it was created.
 * StartLive schedules a one-second repeating timer on the main thread; each tick increments
 * CurrentLiveTime and then calls the supplied callback. PauseLive and StopLive both invalidate and
 * drop that timer, so counting stops but keeps its value, and a later StartLive resumes from the
 * retained count.
 */
using System;
using Foundation;
using System.Collections.Generic;

namespace GarroVik
{
    #region LivingViewer
    public class LivingViewer
    {
        private string _TokenId;
        private string _NickName;
        private DateTime _JoinTime;

        public string TokenId
        {
            get { return _TokenId; }
            set { _TokenId = value; }
        }

        public string NickName
        {
            get { return _NickName; }
            set { _NickName = value; }
        }

        public DateTime JoinTime
        {
            get { return _JoinTime; }
            private set { _JoinTime = value; }
        }

        /// <summary>
        /// Strings start empty rather than null. JoinTime is stamped with the local DateTime.Now,
        /// so it records when this entry was created, and its private setter keeps callers from
        /// changing it later.
        /// </summary>
        public LivingViewer()
        {
            _TokenId = "";
            _NickName = "";
            JoinTime = DateTime.Now;
        }
    }
    #endregion

    #region LivingStream
    public class LivingStream : NSObject
    {
        private string _TokenId;
        private string _UserName;
        private string _UserType;
        private string _RoomId;
        private string _Password;
        private string _SdpOffer;
        private int _MaxViewer;
        private int _MaxLiveTime;
        private int _CurrentViewer;
        private int _CurrentLiveTime;
        private int _StartLiveTime;
        private int _SigSystemTime;
        private int _RemainTime;
        private List<LivingViewer> _Viewer;

        /// <summary>
        /// Holds the timer currently driving CurrentLiveTime, and is null while not running.
        /// StartLive's tick handler compares against this field, so replacing or clearing it makes
        /// ticks from any other timer do nothing.
        /// </summary>
        private NSTimer _Timer;

        #region Proproty

        public string TokenId
        {
            get { return _TokenId; }
            set { _TokenId = value; }
        }

        public string UserName
        {
            get { return _UserName; }
            set { _UserName = value; }
        }

        public string UserType
        {
            get { return _UserType; }
            set { _UserType = value; }
        }

        public string RoomId
        {
            get { return _RoomId; }
            set { _RoomId = value; }
        }

        public string Password
        {
            get { return _Password; }
            set { _Password = value; }
        }

        public string SdpOffer
        {
            get { return _SdpOffer; }
            set { _SdpOffer = value; }
        }

        public int MaxViewer
        {
            get { return _MaxViewer; }
            set { _MaxViewer = value; }
        }

        public int MaxLiveTime
        {
            get { return _MaxLiveTime; }
            set { _MaxLiveTime = value; }
        }

        public int CurrentViewer
        {
            get { return _CurrentViewer; }
            set { _CurrentViewer = value; }
        }

        public int CurrentLiveTime
        {
            get { return _CurrentLiveTime; }
            set { _CurrentLiveTime = value; }
        }

        public int StartLiveTime
        {
            get { return _StartLiveTime; }
            set { _StartLiveTime = value; }
        }

        public int SigSystemTime
        {
            get { return _SigSystemTime; }
            set { _SigSystemTime = value; }
        }

        public int RemainTime
        {
            get { return _RemainTime; }
            set { _RemainTime = value; }
        }

        /// <summary>
        /// Builds a one-line summary from RoomId, Password and TokenId only; the counters and other
        /// strings are left out.
        /// </summary>
        public string ToString()
        {
            return string.Format("RmID={0}, Psw={1}, TkID={2}", this.RoomId, this.Password, this.TokenId);
        }

        /// <summary>
        /// Creates the list on first access, so the getter returns a non-null list. There is no
        /// setter, so callers add and remove entries on this same instance.
        /// </summary>
        public List<LivingViewer> Viewer
        {
            get
            {
                if (_Viewer == null)
                {
                    _Viewer = new List<LivingViewer>();
                }

                return _Viewer;
            }
        }
        #endregion

        public void StartLive(Action callback)
        {
            // The timer is created inside InvokeOnMainThread so it is scheduled on the main run
            // loop, which means the tick handler and the callback run on the main thread.
            this.InvokeOnMainThread(() =>
            {
                _Timer = NSTimer.CreateRepeatingScheduledTimer(1, (obj) =>
                {
                    // Ticks from a timer other than the one now stored in _Timer are ignored, so
                    // if StartLive runs twice, only the newest timer advances the count.
                    if (!obj.Equals(_Timer))
                    {
                        return;
                    }

                    if (obj == null)
                    {
                        return;
                    }

                    // Adds one per one-second tick. For example, three ticks take it from 0 to 3;
                    // after PauseLive and StartLive, two more ticks take it to 5. The callback
                    // runs after the increment, so it sees the new value.
                    this.CurrentLiveTime++;
                    if (callback != null)
                    {
                        callback();
                    }
                });
            });
        }

        /// <summary>
        /// Stops counting by invalidating and clearing the timer while keeping CurrentLiveTime. A
        /// repeated call does nothing because _Timer is already null.
        /// </summary>
        public void PauseLive()
        {
            if (_Timer != null)
            {
                _Timer.Invalidate();
                _Timer = null;
            }
        }

        /// <summary>
        /// Does the same as PauseLive: the timer is invalidated and cleared, but CurrentLiveTime
        /// and the other fields are not reset.
        /// </summary>
        public void StopLive()
        {
            if (_Timer != null)
            {
                _Timer.Invalidate();
                _Timer = null;
            }
        }

        /// <summary>
        /// Strings start empty rather than null; the int counters keep their default of 0 until
        /// set.
        /// </summary>
        public LivingStream()
        {
            this.TokenId = "";
            this.UserName = "";
            this.UserType = "";
            this.RoomId = "";
            this.Password = "";
            this.SdpOffer = "";
        }
    }
    #endregion
}
