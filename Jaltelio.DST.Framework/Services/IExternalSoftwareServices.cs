/*
 * Checks for, downloads and installs newer builds of the application, downloads the latest Iom,
 * opens release notes, and checks for and installs drivers.
 */
using System;
using System.Threading.Tasks;

namespace Jaltelio.DST.Framework.Services
{
    public interface IExternalSoftwareServices
    {
        Task<bool> IsNewerDSTAvailableAsync();
        Task DownloadLatestIomAsync();
        /// <summary>
        /// Progress is reported as an int, and the token allows cancelling; the string it returns
        /// fits the path parameter of InstallDstAsync.
        /// </summary>
        Task<string> DownloadLatestDstAsync(IProgress<int> progress, System.Threading.CancellationToken ct);
        Task InstallDstAsync(string path);
        Task OpenReleaseNoteAsync();
        Task<bool> IsFtdiInstalledAsync();
        Task InstallFtdiDriversAsync();
    }
}
