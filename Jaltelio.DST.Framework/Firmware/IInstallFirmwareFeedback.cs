/*
 * Lets a firmware installation report to the user. Steps are opened with BeginStep and closed with
 * EndStep and a status. Child messages and child progress add detail within a step. Overall
 * progress is either set directly or increased by AddProgress. Each step's state is exposed
 * through IInstallFirmwareStepFeedback, and DialogServices is available for prompts during
 * installation.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using Jaltelio.DST.Framework.Contracts;
using Jaltelio.DST.Presentation.ViewServices;

namespace Jaltelio.DST.Framework.Firmware
{
    public interface IInstallFirmwareFeedback
    {
        IDialogServices DialogServices { get; }
        bool IsMeasuring { get; }
        bool IsFaulted { get; }
        double Progress { get; set; }

        void AddProgress(double amount);
        /// <summary>
        /// Messages are passed as string ids plus params arguments rather than final text. isMajor
        /// marks the step's weight for IsMajor.
        /// </summary>
        void BeginStep(bool isMajor, string messageStringId, params object[] args);
        /// <summary>
        /// The message id defaults to null, so a step can be ended with only a status.
        /// </summary>
        void EndStep(InstallFirmwareFeedbackStatus status, string messageStringId = null, params object[] args);
        void AddChildMessage(string childMessageStringId, params object[] args);
        void AddChildProgress(double amount);
    }

    [JsonConverter(typeof(StringEnumConverter))]
    public enum InstallFirmwareFeedbackStatus
    {
        Ongoing,
        Success,
        Warning,
        Error,
        Skipped
    }

    public interface IInstallFirmwareStepFeedback
    {
        bool IsMajor { get; }
        /// <summary>
        /// This is nullable, so a step can expose no child progress at all, which is different from
        /// a progress of zero.
        /// </summary>
        double? ChildProgress { get; }
        string ChildProgressText { get; }
        InstallFirmwareFeedbackStatus Status { get; }
        string Message { get; }
        string ResultMessage { get; }
    }
}
