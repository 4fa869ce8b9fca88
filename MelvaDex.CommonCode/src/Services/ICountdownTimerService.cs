/*
 * A countdown timer started with a duration that reports ticks, completion or abortion through
 * events.
 */
using Prism.Events;
using System;

namespace MelvaDex.CommonCode.Services
{
    public interface ICountdownTimerService
    {
        void Start(TimeSpan countdownTime);
        void Stop();
        event EventHandler<CommonCode.EventData.TimerEventArgs> Ticked;
        event EventHandler Completed;
        event EventHandler Aborted;
    }
}
