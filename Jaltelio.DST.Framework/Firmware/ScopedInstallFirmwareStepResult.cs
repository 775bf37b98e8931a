/*
 * Result of an install step: a status plus an optional end message string id and its format
 * arguments.
 */
namespace Jaltelio.DST.Framework.Firmware
{
    public class ScopedInstallFirmwareStepResult
    {
        public InstallFirmwareFeedbackStatus Status { get; }
        public string EndMessageStringId { get; }

        public object[] Args { get; }

        public ScopedInstallFirmwareStepResult(InstallFirmwareFeedbackStatus status, string endMessageStringId = null, params object[] args)
        {
            Status = status;
            EndMessageStringId = endMessageStringId;
            Args = args;
        }

        /// <summary>
        /// Lets a step return a bare status. Args is then an empty array and the message id is
        /// null.
        /// </summary>
        public static implicit operator ScopedInstallFirmwareStepResult(InstallFirmwareFeedbackStatus status)
        {
            return new ScopedInstallFirmwareStepResult(status);
        }
    }
}
