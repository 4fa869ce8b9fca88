/*
 * A timer service with parameterless start and stop that raises tick, completion and abort events.
 */
using System;

namespace MelvaDex.CommonCode.Services
{
    public interface ILocalTimeService
    {
        void Start();
        void Stop();
        event EventHandler Ticked;
        event EventHandler Completed;
        event EventHandler Aborted;
    }
}
