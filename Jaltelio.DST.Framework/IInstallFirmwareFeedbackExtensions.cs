/*
 * Runs one firmware installation step against a feedback object. A measuring pass only adds
 * progress; a real pass begins the step, runs it unless an earlier step faulted, adds progress and
 * ends the step with the result's status.
 */
using System;
using System.Threading.Tasks;
using Jaltelio.DST.Framework.Firmware;
using Jaltelio.DST.Logging;

public static class IInstallFirmwareFeedbackExtensions
{
    public static async Task PerformStepAsync(
        this IInstallFirmwareFeedback self,
        Func<Task> performAsync,
        bool isMajor,
        double progress,
        string messageStringId,
        params object[] args
    )
    {
        // Reports Success once the action completes, and an exception from the action still
        // reaches the error handling of the other overload.
        await self.PerformStepAsync(
            async () =>
            {
                await performAsync();
                return new ScopedInstallFirmwareStepResult(
                    InstallFirmwareFeedbackStatus.Success
                );
            },
            isMajor,
            progress,
            messageStringId,
            args
        );
    }

    public static async Task PerformStepAsync(
        this IInstallFirmwareFeedback self,
        Func<Task<ScopedInstallFirmwareStepResult>> performAsync,
        bool isMajor,
        double progress,
        string messageStringId,
        params object[] args
    )
    {
        try
        {
            var result = default(ScopedInstallFirmwareStepResult);
            if (!self.IsMeasuring)
            {
                self.BeginStep(isMajor, messageStringId, args);
                // After a fault the step is still begun and ended, but its action is not run and
                // the step is reported as Skipped.
                result = self.IsFaulted
                    ? (ScopedInstallFirmwareStepResult)InstallFirmwareFeedbackStatus.Skipped
                    : await performAsync();
            }
            self.AddProgress(progress);
            if (!self.IsMeasuring)
            {
                self.EndStep(result.Status, result.EndMessageStringId);
            }
        }
        catch (Exception x)
        {
            // A failing step is logged, still adds its progress, and ends with Error.
            LogManager.Current.GetLogger<IInstallFirmwareFeedback>().Error(x, "Failed to perform firmware installation step.");
            self.AddProgress(progress);
            self.EndStep(InstallFirmwareFeedbackStatus.Error);
        }
    }
}
