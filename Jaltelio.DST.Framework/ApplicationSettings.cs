/*
 * Application-wide settings whose properties carry their defaults: the developer, output-window,
 * debug-info and verbose-logging switches start off, the disconnection check on exit starts on,
 * sessions are recorded every five seconds and one recent connection is kept.
 */
using System;
using Jaltelio.DST.Settings;

namespace Jaltelio.DST.Framework
{
    public class ApplicationSettings : SettingsRoot<ApplicationSettings>
    {
        public bool IsDeveloperModeEnabled { get; set; }

        public bool IsExternalProcessOutputWindowsEnabled { get; set; }

        public bool IsActivityDebugInfoEnabled { get; set; }

        public string CandidateVersion { get; set; }

        public TimeSpan SessionRecordingInterval { get; set; } = TimeSpan.FromSeconds(5);

        public bool IsDeviceDisconnectionOnExitCheckEnabled { get; set; } = true;

        public int MaxRecentConnectionCount { get; set; } = 1;

        public bool IsVerboseLoggingEnabled { get; set; }

        public string ImcApiPath { get; set; } = "imc_api.exe";

        public string ArtifactoryUrl { get; set; } = "https://artifacts.example/artifactory/api/storage/software-deployed-local";

        public string DocumentServerUrl { get; set; } = "https://tpi.example/Home/";
    }
}
