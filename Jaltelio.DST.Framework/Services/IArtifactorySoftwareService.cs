/*
 * Imports a firmware package through a caller-supplied import function. It reports integer
 * progress, takes a cancellation token that defaults to none, and returns an outcome from the
 * nested State enum.
 */
using System;
using System.Threading.Tasks;
using Jaltelio.DST.Framework.Firmware;

namespace Jaltelio.DST.Framework.Services
{
    public interface IArtifactorySoftwareService
    {
        public enum State
        {
            None,
            Success,
            Failed,
            Canceled
        }

        /// <summary>
        /// The caller supplies the import step as a delegate from string to package; a lambda
        /// wrapping IFirmwareServices.ImportFirmwarePackageAsync fits it.
        /// </summary>
        Task<State> ImportFirmwarePackageAsync(
            Func<string, Task<IFirmwarePackage>> ImportFirmwarePackageAsyncFunc,
            IProgress<int> progress,
            System.Threading.CancellationToken ct = default
        );
    }
}
