/*
 * An alarm on a device with its current code and time, a settable manual-reset flag, and a change
 * event for the code and for the flag.
 */
using System;

namespace Jaltelio.DST.Framework {
    public interface IAlarm {
        IDevice Device { get; }
        string Name { get; }
        AlarmCode CurrentCode { get; }
        DateTime? Timestamp { get; }
        bool IsManuallyReset { get; set; }

        event EventHandler CurrentCodeChanged;
        event EventHandler IsManuallyResetChanged;
    }
}
