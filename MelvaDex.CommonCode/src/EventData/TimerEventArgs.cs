/*
 * Event data that carries the time remaining as a TimeSpan.
 */
using System;

namespace MelvaDex.CommonCode.EventData
{
    public class TimerEventArgs : EventArgs
    {
        public TimeSpan TimeRemaining { get; set; }
    }
}
