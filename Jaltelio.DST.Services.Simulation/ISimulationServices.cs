/*
 * Contract for starting the simulation service and for creating, finding by serial number and
 * deleting simulators asynchronously.
 */
using System.Threading.Tasks;

using Jaltelio.DST.Framework;


namespace Jaltelio.DST.Services.Simulation
{
    public interface ISimulationServices
    {
        Task InitializeAsync();

        Task<ISimulator> CreateSimulatorAsync(string name, string productId);

        Task<ISimulator> GetSimulatorAsync(string serialNumber);

        Task DeleteSimulatorAsync(ISimulator simulator);
    }
}
