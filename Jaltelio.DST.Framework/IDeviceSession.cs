/*
 * A session with a device, with an editable name and comment and a start and end time. EndTime is
 * nullable, and IsLive flags a live session. ToContract and GetInfo give its contract and summary
 * forms.
 */
using System;
using Jaltelio.DST.Framework.Contracts;

namespace Jaltelio.DST.Framework
{
    public interface IDeviceSession : IModel
    {
        IDevice Device { get; }
        string Name { get; set; }
        string Comment { get; set; }
        DateTime StartTime { get; }
        DateTime? EndTime { get; }
        bool IsLive { get; }

        DeviceSessionContract ToContract();
        DeviceSessionInfo GetInfo();
    }
}
