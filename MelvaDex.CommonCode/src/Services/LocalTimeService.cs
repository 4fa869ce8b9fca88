/*
 * Raises Ticked once a minute on the Xamarin.Forms device timer until Stop is called. Stop only
 * sets flags, and the next tick sees them, raises Aborted and ends the timer. While that stop is
 * pending, m_stopping lets a new Start just clear it and keep the running timer rather than start
 * a second one.
 */
using System;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.CommunityToolkit.Initializer;
using Xamarin.Forms;

namespace MelvaDex.CommonCode.Services
{
    /// <summary>
    /// - this is a fire-n-forget timer
    /// - timer must run every 1 minute
    /// - timer will stop only when Stop() is called
    /// </summary>
    public class LocalTimeService : ILocalTimeService
    {
        private bool m_stopTimer;
        private TimeSpan m_minute = new TimeSpan(hours: 0, minutes: 1, seconds: 0);
        private readonly TimeSpan m_interval;
        private bool m_stopping;
        private bool m_timerRunning;

        public LocalTimeService()
        {
            this.m_interval = this.m_minute;
        }

        public event EventHandler Ticked;
        public event EventHandler Completed;
        public event EventHandler Aborted;

        public void Start()
        {
            if (m_stopping)
            {
                this.m_stopTimer = false;
                this.m_stopping = false;
                return;
            }

            this.m_stopTimer = false;
            this.m_timerRunning = true;

            Device.StartTimer(m_interval, () =>
            {
                if (m_stopTimer)
                {
                    m_stopping = false;
                    m_timerRunning = false;
                    Aborted?.Invoke(this, EventArgs.Empty);
                    return false;
                }

                Ticked?.Invoke(this, EventArgs.Empty);

                // Checked again because a Ticked handler may call Stop, in which case Completed is
                // raised instead of Aborted and the timer ends here.
                if (m_stopTimer)
                {
                    m_stopping = false;
                    m_timerRunning = false;
                    Completed?.Invoke(this, EventArgs.Empty);
                }

                return !m_stopTimer;
            });
        }

        public void Stop()
        {
            m_stopTimer = true;
            // A Stop with no timer running leaves m_stopping false, so the next Start begins a new
            // timer.
            m_stopping = m_timerRunning;
        }
    }
}
