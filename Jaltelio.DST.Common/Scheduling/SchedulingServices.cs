/*
 * Runs callbacks on background tasks after a delay, once or repeatedly, and logs what they throw
 * instead of rethrowing it. Schedule starts a loop task and returns at once. Invoke runs each
 * call, and for Sequential callbacks it takes the semaphore shared by this singleton.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using Jaltelio.DST.Ioc;
using Jaltelio.DST.Logging;

namespace Jaltelio.DST.Scheduling
{
    /// <summary>
    /// Runs callbacks after a delay: once (<see cref="SchedulationMode.Once"/>, <see cref="SchedulationMode.ExecuteOnceAsync"/>)
    /// or every delay until cancelled (all other modes). <see cref="SchedulationMode.Sequential"/> callbacks never run at the same time.
    /// </summary>
    [Export(typeof(ISchedulingServices), LifeStyle = ComponentLifeStyle.Singleton)]
    public class SchedulingServices :
        ISchedulingServices,
        ILoggable
    {
        //  Methods
        //
        public void Schedule(
            TimeSpan delay,
            SchedulationMode mode,
            Action callback,
            Func<bool> isCancelled)
        {
            // Null means never cancelled.
            isCancelled = isCancelled ?? (() => false);
            var isRepeated = mode != SchedulationMode.Once && mode != SchedulationMode.ExecuteOnceAsync;

            Task.Factory.StartNew(
                async () =>
                {
                    do
                    {
                        // The delay comes before every run, and the next wait starts after the
                        // callback returns: with 5 s, runs come at about 5 s and then 5 s after
                        // each callback ends.
                        await Task.Delay(delay);

                        // Cancellation is checked only after each wait, so it takes effect at the
                        // next due run; the loop then ends without calling back.
                        if (isCancelled())
                            return;

                        Invoke(mode, callback);
                    }
                    while (isRepeated);
                },
                mode == SchedulationMode.HighPriority ? TaskCreationOptions.LongRunning : TaskCreationOptions.None);
        }


        //  Implementation
        //
        private void Invoke(
            SchedulationMode mode,
            Action callback)
        {
            var isSequential = mode == SchedulationMode.Sequential;
            // Other modes skip the semaphore and may overlap with each other and with Sequential
            // callbacks.
            if (isSequential)
                sequentialLock.Wait();

            try
            {
                callback();
            }
            catch (Exception e)
            {
                // Caught, so a repeated callback that fails keeps being scheduled.
                this.LogError(e, $"A scheduled callback failed: {e.Message}");
            }
            finally
            {
                if (isSequential)
                    sequentialLock.Release();
            }
        }


        //  Fields
        //
        private readonly SemaphoreSlim sequentialLock = new SemaphoreSlim(1, 1);
    }
}
