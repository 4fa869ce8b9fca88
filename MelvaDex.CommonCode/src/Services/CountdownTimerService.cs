/*
 * Counts down from a given time in one-second steps on the Xamarin.Forms device timer. After each
 * step it raises Ticked with the time left, and it raises Completed on the step that reaches zero
 * or below. Stop only sets a flag, so the countdown ends at the next tick, which raises Aborted
 * instead of Ticked.
 */
using MelvaDex.CommonCode.EventData;
using Xamarin.Forms;
using System;

namespace MelvaDex.CommonCode.Services
{
    public class CountdownTimerService : ICountdownTimerService
    {
        private bool m_stopped;
        private TimeSpan m_timeRemaining;
        private TimeSpan m_second = new TimeSpan(hours:0, minutes: 0, seconds: 1);
        private readonly TimeSpan m_interval;

        public CountdownTimerService()
        {
            this.m_interval = this.m_second;
        }

        public event EventHandler<TimerEventArgs> Ticked;

        public event EventHandler Completed;

        public event EventHandler Aborted;

        public void Start(TimeSpan countdownTime)
        {
            this.m_timeRemaining = countdownTime;
            m_stopped = false;

            Device.StartTimer(m_interval, () =>
            {
                if (m_stopped)
                {
                    Aborted?.Invoke(this, EventArgs.Empty);
                    return false;
                }

                // Each tick removes exactly one second, matching the timer interval set in the
                // constructor.
                m_timeRemaining -= m_second;

                Ticked?.Invoke(this, new TimerEventArgs { TimeRemaining = m_timeRemaining });

                // The countdown ends once no time is left; a start value that is not a whole
                // number of seconds, such as 2.5 s, goes 1.5, 0.5, -0.5 and completes there.
                if (m_timeRemaining <= TimeSpan.Zero)
                {
                    m_stopped = true;
                }

                if (m_stopped)
                {
                    Completed?.Invoke(this, EventArgs.Empty);
                }

                // Returning false tells Device.StartTimer to stop repeating, which happens after
                // Completed here or after Aborted above.
                return !m_stopped;
            });
        }

        public void Stop()
        {
            m_stopped = true;
        }
    }
}
