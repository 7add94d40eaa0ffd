/*
 * Wraps a System.Timers.Timer and re-raises its Elapsed tick as this object's Elapsed event, with
 * the wrapper as sender. Each start or reset builds a fresh inner timer from the stored delay (500
 * ms by default), and stop detaches the handler and drops the reference.
 */
using System.Timers;

namespace Octopus.Loop
{
    public class CMTimer
    {
        public const int TIMER_DELAY = 500;

        public delegate void CMTimerElapsedEventHandler(object sender, System.Timers.ElapsedEventArgs e);
        public event CMTimerElapsedEventHandler Elapsed;

        int delay;
        int num_reps;
        System.Timers.Timer timer;

        public CMTimer()
        {
            this.delay = CMTimer.TIMER_DELAY;
        }

        /// <summary>
        /// No SynchronizingObject is set on the inner timer, so this handler and every Elapsed
        /// subscriber run on a thread-pool thread, not the UI thread.
        /// </summary>
        private void timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            if (this.Elapsed != null)
            {
                this.Elapsed(this, e);
            }
        }

        public void start()
        {
            this.timer = new System.Timers.Timer(delay);
            this.timer.Elapsed += new ElapsedEventHandler(this.timer_Elapsed);
            this.timer.Start();
        }

        public void reset()
        {
            if (this.timer != null)
            {
                this.timer.Elapsed -= new ElapsedEventHandler(this.timer_Elapsed);
            }


            this.timer = new System.Timers.Timer(this.delay);
            this.timer.Elapsed += new ElapsedEventHandler(this.timer_Elapsed);
            this.timer.Start();
        }

        public void stop()
        {
            if (this.timer != null)
            {
                this.timer.Elapsed -= new ElapsedEventHandler(this.timer_Elapsed);
            }

            this.timer = null;
        }

        public int Delay
        {
            get { return this.delay; }
            // Changing Delay while a timer exists retunes the live timer; otherwise the value only
            // takes effect at the next start or reset.
            set
            {
                this.delay = value;
                if (this.timer != null)
                    this.timer.Interval = this.delay;
            }
        }
    }
}
