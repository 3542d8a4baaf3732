/*
 * Measures elapsed time and blocks threads on wait handles. Start resets the counters, records a
 * UTC start time and runs a one-second timer that updates UseTotalSeconds and raises
 * SecondChanged. Finish records elapsed and total time once, stops the timer and releases any
 * waiter. Wait, Continues and Cancel share one handle per instance, while static StartWait and
 * StopWait pair up across callers by string key.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Foundation;

namespace GarroVik
{
	// for checking the time
	public class AirWatch
	{

		DateTime _startTime = DateTime.UtcNow;
		DateTime _finishTime = DateTime.UtcNow;
		double _elapsedMilliseconds = 0;
		double _totalSeconds = 0;
		/// <summary>
		/// This is the timeout for Continues, and Wait(seconds) overwrites it, so later Continues
		/// calls use the new value.
		/// </summary>
		int _waitTime = 15 * 1000;		// 15 second default
		int _waitStackCount = 0;
		int _MaxWaitStackCount = 1;
		double _useTotalSeconds=0;
		string _aw_Name = "";
		ManualResetEvent _wait_handler = null;
		NSTimer _tmrWatch = null;
		public bool IsStarted = false ;
		
		public event EventHandler SecondChanged;


		public AirWatch()
		{
		}

		public AirWatch(string name)
		{
			_aw_Name = name;
		}

		static Dictionary<string,ManualResetEvent> _slots;
		/// <summary>
		/// Blocks the caller for up to timer seconds, or until StopWait is called with the same
		/// key.
		/// </summary>
		public static void StartWait(int timer,string key){
			if(_slots == null)
				_slots = new Dictionary<string, ManualResetEvent>();

			_slots[key] = new ManualResetEvent(false);
			_slots[key].Reset();

			_slots[key].WaitOne(timer * 1000);
		}

		public static void StopWait(string key){
			if(_slots == null)
				_slots = new Dictionary<string, ManualResetEvent>();

			// Unknown keys are ignored, and a released key is removed so its event is set only
			// once.
			if(_slots.ContainsKey(key)){
				_slots[key].Set();
				_slots.Remove(key);
			}
		}

		public bool Start()
		{
			if(!IsStarted)
			{
				// Releases any thread still waiting on the previous handle before a fresh one
				// replaces it.
				if (_wait_handler != null) { _wait_handler.Set(); }
				_wait_handler = null;
				_waitStackCount = 0;
				_totalSeconds = 0;
				_elapsedMilliseconds = 0;
				_useTotalSeconds = 0;
				_startTime = DateTime.UtcNow;
				_wait_handler = new ManualResetEvent(false);
				IsStarted = true;
				_tmrWatch = NSTimer.CreateRepeatingScheduledTimer(1, tmrWatch_Tick);
			}
			return true;
		}

		public double UseTotalSeconds{get{return _useTotalSeconds;}}

		public void Finish()
        {
            // The times are recorded only once per Start, but stopping the timer and Cancel run on
            // every call.
            if (IsStarted)
            {
                IsStarted = false;
                _finishTime = DateTime.UtcNow;
                _elapsedMilliseconds = (_finishTime - _startTime).TotalMilliseconds;
                _totalSeconds = (_finishTime - _startTime).TotalSeconds;
            }
			if (_tmrWatch != null) { _tmrWatch.Invalidate(); _tmrWatch = null; }
			Cancel();
        }

		public DateTime FinishTime { get { return _finishTime; } }

		public DateTime StartTime { get { return _startTime; } }

		public string Name { get { return _aw_Name; } }

		public double CurrentSeconds { get { return (DateTime.UtcNow - _startTime).TotalSeconds; } }

		public double CurrentMilliseconds { get { return (DateTime.UtcNow - _startTime).TotalMilliseconds; } }

		public long StartUnixMilliseconds() { return DateTimeHelper.ToUnixMilliseconds(_startTime); }
		public long EndUnixMilliseconds() { return DateTimeHelper.ToUnixMilliseconds(_finishTime); }
		public long StartUnixSeconds() { return DateTimeHelper.ToUnixSeconds(_startTime); }
		public long EndUnixSeconds() { return DateTimeHelper.ToUnixSeconds(_finishTime); }


		public double Timing
		{
			get
			{
				// Reading Timing restarts the clock. For example, 250 ms after Start it returns
				// 250, and the next read measures from that moment.
				double lastTime = (DateTime.UtcNow - _startTime).TotalMilliseconds;
				_startTime = DateTime.UtcNow;
				return lastTime;
			}
		}

		public void Wait()
		{
			if (_wait_handler == null) { _wait_handler = new ManualResetEvent(false); }

			_wait_handler.WaitOne();
		}

		public void Wait(int seconds)
		{
			_waitTime = seconds * 1000;
			if (_wait_handler == null) { _wait_handler = new ManualResetEvent(false); }
			_wait_handler.WaitOne(_waitTime);

		}

		public void Cancel()
		{
			// Setting and then dropping the handle wakes the current waiters; the next wait
			// creates a new unset handle.
			if (_wait_handler != null) { _wait_handler.Set(); _wait_handler = null; }
		}

		public void Continues()
		{
			_waitStackCount++;

			if (_wait_handler == null) { _wait_handler = new ManualResetEvent(false); }

			// Resetting makes this call block even if the handle was already set, for up to
			// _waitTime (15 s by default).
			_wait_handler.Reset();
			_wait_handler.WaitOne(_waitTime);
		}
		void tmrWatch_Tick(NSTimer t)
		{
			if(!t.Equals(_tmrWatch)) return;

			_useTotalSeconds = DateTime.UtcNow.Subtract(_startTime).TotalSeconds;
			if(SecondChanged != null){
				SecondChanged(this,EventArgs.Empty);
			}

		}
		public int WaitCount { get { return _waitStackCount; } }
		public void Reset() { Log.Debug("Reset SSID", _waitStackCount); _waitStackCount = 0; _MaxWaitStackCount = 2; }
		public int MaxWaitCount { get { return _MaxWaitStackCount; } }
		public double ElapsedMilliseconds { get { return _elapsedMilliseconds; } }
		public double TotalSeconds { get { return _totalSeconds; } }
	}
}
