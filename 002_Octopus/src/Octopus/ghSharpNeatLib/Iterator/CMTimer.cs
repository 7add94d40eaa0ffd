/*
 * Wraps a System.Timers.Timer that ticks every Delay milliseconds (500 by default) and re-raises
 * each tick through its own Elapsed event, with itself as the sender. start and reset each build a
 * fresh timer from the current delay and attach the forwarding handler. stop and reset detach that
 * handler from the previous timer, so its ticks no longer reach listeners.
 */
using System.Timers;
using System.Threading;

namespace Octopus.ghSharpNeatLib.Iterator
{
    public class CMTimer
    {
        public const int TIMER_DELAY = 500;
        public event CMTimerElapsedEventHandler Elapsed;

        private int delay;
        private int num_reps;
        private System.Timers.Timer timer;

        public CMTimer()
        {
            this.delay = CMTimer.TIMER_DELAY;
        }

        /// <summary>
        /// Forwards a tick only when there is a subscriber, and passes the ElapsedEventArgs on
        /// unchanged.
        /// </summary>
        void timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (Elapsed != null)
            {
                Elapsed(this, e);
            }
        }    
   
        public void start()
        {
            timer = new System.Timers.Timer(delay);
            timer.Elapsed += new ElapsedEventHandler(timer_Elapsed);
            timer.Start();
        }

        public void reset()
        {
            if (timer != null)
            {
                timer.Elapsed -= new ElapsedEventHandler(timer_Elapsed);
            }

            timer = new System.Timers.Timer(delay);
            timer.Elapsed += new ElapsedEventHandler(timer_Elapsed);
            timer.Start();
        }

        public void stop()
        {
            if(timer != null)
            {
                timer.Elapsed -= new ElapsedEventHandler(timer_Elapsed);
            }

            timer = null;
        }

        /// <summary>
        /// Setting Delay also sets the Interval of an existing timer, so the new period takes
        /// effect without a reset.
        /// </summary>
        public int Delay
        {
            get { return delay; }
            set 
            { 
                delay = value;

                if (timer != null)
                {
                    timer.Interval = delay;
                }
            }
        }
    }
}
