/*
 * Watches for user inactivity on one background thread, started when the singleton is first used.
 * Code records activity through LastActivity; every second the thread compares that time plus 180
 * seconds with now and, once it is passed, raises TimeoutEvent through NotifyTimeout and restarts
 * the count. Pause blocks the thread on a ManualResetEvent, and Resume restarts the count before
 * releasing it, so paused time is never counted. StopRunning ends the loop after its current pass.
 */
using System;
using System.Threading;

namespace UpdaterUI.Utilities
{
    /// <summary>
    /// Notifies a timeout when no activity has been registered for 3 minutes.
    /// </summary>
    public class IdleDetection : ITimeoutPublisher
    {
        #region Constants
        private const int MaxIdleSeconds = 180;
        private const int CheckIdleTimeIntervalSeconds = 1;
        #endregion Constants
	    
        private delegate void Timeout(ITimeoutPublisher publisher);
        private event Timeout TimeoutEvent;

        private static DateTime s_lastActivityTime = GetLocalTime();
        private static readonly object s_lastActivityLock = new object();
        private static bool s_doRun = true;
        /// <summary>
        /// Created signalled, so checking starts unpaused.
        /// </summary>
        private static readonly ManualResetEvent s_wait = new ManualResetEvent(true);
        private static readonly IdleDetection s_instance = new IdleDetection();
       
        public static DateTime LastActivity
        {
            set
            {
                lock(s_lastActivityLock) {
                    s_lastActivityTime = value;
                }
            }
        }

        public static IdleDetection Instance
        {
            get { return s_instance; }
        }

        private IdleDetection()
        {
            Thread thread = new Thread(CheckForExceededIdleTime);
            thread.Name = "IdleDetection-" + DateTime.Now;
            // A background thread never keeps the process alive at exit.
            thread.IsBackground = true;
            thread.Start();
        }

        private static void CheckForExceededIdleTime()
        {
            while(s_doRun) {
                s_wait.WaitOne();
                if(!s_doRun) break; // Stop thread if heartbeat cycle has ended
                // Example: last activity at 10:00:00 gives a limit of 10:03:00, and the timeout
                // fires on the first check after that, up to about a second late.
                DateTime max;
                lock(s_lastActivityLock) {
                    max = s_lastActivityTime.AddSeconds(MaxIdleSeconds);
                }
                DateTime now = GetLocalTime();
                if(max < now) {
                    s_instance.NotifyTimeout();
                    // Resetting the time keeps the event from firing again every second; the next
                    // one comes only after another 180 idle seconds.
                    LastActivity = GetLocalTime(); // DateTime always follow a desired time flow
                }
                Thread.Sleep(CheckIdleTimeIntervalSeconds * 1000);
            }
        }

        public static void StopRunning()
        {
            // A paused thread is still blocked in WaitOne, so it exits only after Resume releases
            // it.
            s_doRun = false;
        }

        public static void Pause()
        {
            s_wait.Reset();
        }

        public static void Resume()
        {
            LastActivity = GetLocalTime(); // DateTime always follow a desired time flow
            s_wait.Set();
        }

        private static DateTime GetLocalTime()
        {
            return DateTime.Now;
        }

        #region ITimeoutPublisher Members

        public void RegisterListener<T>(T listener) where T : ITimeoutListener
        {
            TimeoutEvent += listener.OnTimeout;
        }

        public void UnregisterListener<T>(T listener) where T : ITimeoutListener
        {
            TimeoutEvent -= listener.OnTimeout;
        }

        public void NotifyTimeout()
        {
            if (TimeoutEvent != null)
            {
                TimeoutEvent(this);
            }
        }

        #endregion
    }
}
