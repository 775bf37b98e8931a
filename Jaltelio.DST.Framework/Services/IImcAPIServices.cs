/*
 * Client for the Imc API. It exposes a port number, opens the API docs and recovers a drive on a
 * given port. It uploads firmware to an Io unit or a Smart FLS, with their progress read through
 * IResponse, and it fetches alarm and blackbox logs by serial port.
 */
using System.Threading.Tasks;

namespace Jaltelio.DST.Framework.Services
{
    public interface IImcAPIServices
    {
        void Initialize();

        int GetPortNumber();
        Task OpenImcApiDocsAsync();

        Task<string> BrickedDriveRecoveryAsync(string port);

        /// <summary>
        /// Progress is Current out of Total as floats, so 30 of 120 gives 0.25. Because these are
        /// floats, a Total of zero gives NaN or infinity instead of throwing.
        /// </summary>
        Task<IResponse> GetIoFirmwareProgressAsync();
        Task<IResponse> GetSmartFlsProgressAsync();

        /// <summary>
        /// This still returns a Task even though, unlike its Smart FLS counterpart, the name has no
        /// Async suffix.
        /// </summary>
        Task UploadFirmwareToIoUnit(string filePath, string port);
        Task UploadFirmwareToSmartFlsAsync(string filePath, string port);

        Task<string> GetSmartFlsAlarmLogAsync(string serialPort);
        Task<string> GetIoAlarmLogAsync(string serialPort);
        Task<string> GetIoBlackboxLogAsync(string serialPort);
    }

    public interface IResponse
    {
        bool Finished { get; }
        float Current { get; }
        float Total { get; }
        string Error { get; }
    }
}
