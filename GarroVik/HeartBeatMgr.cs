/*
 * Keeps the server session alive from a one-shot timer that a single shared instance arms with the
 * ping interval from AirPushConfig. Each tick sends a heartbeat through the shared AirSocket and
 * retries a configured number of times if it fails. When every attempt fails, it stops the timer
 * and restarts push listening on a separate thread. StartHeartBeat must run before the first tick
 * because the handler reads the stored config.
 */
using System.Timers;
using Serilog;

namespace GarroVik
{
    public class HeartBeatMgr
    {
        private Timer m_Timer;
        private AirPushConfig config;

        private AirSocket _airSocket;

        private AirSocket m_AirSocket
        {
            get
            {
                if (_airSocket == null)
                {
                    _airSocket = AirSocket.Shares;
                }

                return _airSocket;
            }
        }


        private bool _hasStarted = false;

        private HeartBeatMgr()
        {
        }

        private static HeartBeatMgr _instance;
        public static HeartBeatMgr Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_lock)
                    {
                        if (_instance == null)
                        {
                            _instance = new HeartBeatMgr();
                        }
                    }
                }

                return _instance;
            }
        }
        private static readonly object _lock = new object();

        public bool HasStarted
        {
            get
            {
                return _hasStarted;
            }

            set
            {
                _hasStarted = value;
            }
        }

        public void StartHeartBeat(AirPushConfig config)
        {
            // A repeated call also drops its new config, so StopHeartBeat must run first to change
            // settings.
            if (m_Timer == null) //防止二次进入
            {
                this.config = config;
                // The interval is PingInterval minus 10 seconds, in milliseconds, so 30 gives
                // 20000 ms. A PingInterval of 10 or less yields a non-positive interval, which the
                // Timer constructor rejects.
                m_Timer = new Timer(1000 * (this.config.PingInterval - 10)); 
                m_Timer.Elapsed += OnTimedEvent;
                // One-shot, so retries that take longer than the interval cannot overlap the next
                // tick; the handler rearms the timer itself.
                m_Timer.AutoReset = false;
                m_Timer.Start();

                _hasStarted = true;
            }
        }

        public void StopHeartBeat()
        {
            _hasStarted = false;

            if (m_Timer != null)
            {
                m_Timer.Elapsed -= OnTimedEvent;
                m_Timer.Stop();
                m_Timer.Dispose();

                m_Timer = null;
            }
        }

        /// <summary>
        /// 发送心跳包，让服务器保持会话
        /// </summary>
        /// <param name="source"></param>
        /// <param name="e"></param>
        private void OnTimedEvent(object source, ElapsedEventArgs e)
        {
            if (!PostHeartBeat())
            {
                bool sucess = false;
                // Counting the first attempt, up to PingFailTry + 1 posts are made, so 3 gives at
                // most 4, with a PingFailTryInterval wait after each failed retry.
                for (int i = 0; i < config.PingFailTry; i++)
                {
                    if (PostHeartBeat())
                    {
                        sucess = true;
                        break;
                    }
                    else
                    {
                        Log.Debug("cd53de5d741541c2fdb1b047e0f01fe01d5ddf38824362dc4ed60c977e2d46f8e43ea68df37a05a2", sucess, i);
                        SeldeVia.Utility.WaitSeconds(config.PingFailTryInterval, "dxDt");
                    }
                }

                if (!sucess)//重试失败
                {
                    StopHeartBeat();
                    // The restart runs on another thread, so this timer callback returns without
                    // waiting for it.
                    ThreadManager.Shares.Start("dxDt", RestartPush, null, System.Threading.ThreadPriority.Normal);
                }
            }

            // After a stop m_Timer is null and nothing restarts; otherwise Start arms the one-shot
            // timer for the next tick.
            m_Timer?.Start();
        }

        private bool PostHeartBeat()
        {
            Log.Debug("fb983ba296f91e3df5e8dc40362ef0cc24ddba808d2631354c23a43eaf681a12");
            return m_AirSocket.PostHeartBeat(config.PingTimeout);
        }

        private void RestartPush()
        {
            m_AirSocket.RestartPushListen(false, "dxDt");
        }
    }
}
