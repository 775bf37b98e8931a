/*
 * A named operation run against a device. It is built by a factory identified by OperationName,
 * set up through InitializeAsync with a name, a device and an exclusive-mode override, invoked
 * with JSON parameters, and then torn down with UninitializeAsync.
 */
using Newtonsoft.Json.Linq;
using System.Threading.Tasks;
using Jaltelio.DST.FactoryModel;
using Jaltelio.DST.Presentation.ViewServices;

namespace Jaltelio.DST.Framework
{
    public interface IDeviceOperation
    {
        string Name { get; }
        IDevice Device { get; }

        Task InitializeAsync(string name, IDevice device, bool overrideExclusiveMode);
        Task UninitializeAsync();
        /// <summary>
        /// Parameters arrive as an untyped JObject, so each operation reads and validates its own
        /// keys.
        /// </summary>
        Task InvokeAsync(JObject jParameters);
    }

    public interface IDeviceOperationFactory : IFactory<IDeviceOperation>
    {
        string OperationName { get; }
    }
}
