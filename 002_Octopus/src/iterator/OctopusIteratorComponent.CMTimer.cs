using Timer = System.Timers.Timer;
using TimerElapsedEventArgs = System.Timers.ElapsedEventArgs;

namespace iterator
{
    /// <summary>
    /// Wraps System.Timers.Timer; Elapsed fires on a thread-pool thread, so handlers must marshal
    /// any UI work themselves.
    /// </summary>
    public class CMTimer
    {
        public const int TIMER_DELAY = 500;

        private int delay;
        private int num_reps;
        private Timer timer;

        public event CMTimerElapsedEventHandler Elapsed;

        /// <summary>
        /// This class is an intermediary for System timers within the application
        /// As there are several issues regarding Invoke() with timers, this class must be used instead
        /// of a regular timer instance.
        /// The delay between timer events starts at TIMER_DELAY milliseconds.
        /// </summary>
        public CMTimer()
        {
            delay = TIMER_DELAY;
        }

        void timer_Elapsed(object sender, TimerElapsedEventArgs e)
        {
            if (Elapsed != null)
            {
                Elapsed(this, e);
            }
        }

        /// <summary>
        /// Start the timer, use this to begin the timer (initial start, or after reset)
        /// </summary>
        public void start()
        {
            timer = new Timer(delay);
            timer.Elapsed += new System.Timers.ElapsedEventHandler(timer_Elapsed);
            timer.Start();
        }

        /// <summary>
        /// Use this to reset the timer (can help to keep things slightly organized)
        /// </summary>
        public void reset()
        {
            if (timer != null)
            {
                // Only unsubscribes; the old timer is neither stopped nor disposed here.
                timer.Elapsed -= new System.Timers.ElapsedEventHandler(timer_Elapsed);
            }

            timer = new Timer(delay);
            timer.Elapsed += new System.Timers.ElapsedEventHandler(timer_Elapsed);
            timer.Start();
        }

        /// <summary>
        /// Stop the timer. Use this to stop the timer when we no longer need it.
        /// </summary>
        public void stop()
        {
            if (timer != null)
            {
                timer.Elapsed -= new System.Timers.ElapsedEventHandler(timer_Elapsed);
            }

            // stop() drops the handler and the reference but never calls Stop on the timer itself.
            timer = null;
        }

        public int Delay
        {
            get
            {
                return delay;
            }
            set
            {
                delay = value;

                if (timer != null)
                {
                    // Applied to a running timer right away; otherwise it is used by the next
                    // start or reset.
                    timer.Interval = delay;
                }
            }
        }
    }
}
