/*
 * A simulated device for a product. Values are read and written asynchronously, with adjustable
 * read and write delays. A virtual HMI window can be opened and closed, and firmware packages can
 * be written and read back. Events report value changes, firmware changes and requests to
 * disconnect.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using Jaltelio.DST.Framework.Contracts;
using Jaltelio.DST.Framework.Firmware;

namespace Jaltelio.DST.Framework
{
    public interface ISimulator : IDisposable
    {
        string SerialNumber { get; }
        string Name { get; }
        IProduct Product { get; }
        /// <summary>
        /// The delays are settable, so they can be changed on a running simulator.
        /// </summary>
        TimeSpan ReadValueDelay { get; set; }
        TimeSpan WriteValueDelay { get; set; }

        event EventHandler DisconnectRequested;
        event EventHandler<SimulatorValuesChangedEventArgs> ValuesChanged;
        event EventHandler FirmwareChanged;

        SimulatorContract ToContract();
        /// <summary>
        /// The result is a dictionary of string keys to bool rather than a single flag, so outcomes
        /// can differ per key.
        /// </summary>
        Task<Dictionary<string, bool>> WriteValuesAsync(DeviceElementValue[] values);
        Task<DeviceElementValue[]> ReadValuesAsync(IEnumerable<string> deviceElementNames);
        /// <summary>
        /// Returns object, so a caller must cast to the window type the implementation creates.
        /// </summary>
        Task<object> OpenVirtualHMIWindowAsync();
        Task CloseVirtualHMIWindowAsync();
        Task WriteFirmwareAsync(IFirmwarePackage firmwarePackage);
        Task<IFirmwarePackage> ReadFirmwareAsync();
    }
}
