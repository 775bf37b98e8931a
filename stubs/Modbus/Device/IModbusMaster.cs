// Stand-in for the in-house Modbus library (namespace Modbus.Device): the master side of a Modbus link.
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Modbus.Device
{
    public interface IModbusMaster : IDisposable
    {
        /// <summary>Function code 1.</summary>
        Task<bool[]> ReadCoilsAsync(byte slaveAddress, ushort startAddress, ushort numberOfPoints, CancellationToken ct);

        /// <summary>Function code 2.</summary>
        Task<bool[]> ReadInputsAsync(byte slaveAddress, ushort startAddress, ushort numberOfPoints, CancellationToken ct);

        /// <summary>Function code 3.</summary>
        Task<ushort[]> ReadHoldingRegistersAsync(byte slaveAddress, ushort startAddress, ushort numberOfPoints, CancellationToken ct);

        /// <summary>Function code 4.</summary>
        Task<ushort[]> ReadInputRegistersAsync(byte slaveAddress, ushort startAddress, ushort numberOfPoints, CancellationToken ct);

        /// <summary>Function code 5.</summary>
        void WriteSingleCoil(byte slaveAddress, ushort coilAddress, bool value);

        /// <summary>Function code 6.</summary>
        void WriteSingleRegister(byte slaveAddress, ushort registerAddress, ushort value);

        /// <summary>
        /// Function code 21 (write file record): writes <paramref name="data"/> to the file from record (register) 0 on,
        /// at most <paramref name="recordMaxSizeInBytes"/> bytes a request, waiting <paramref name="delay"/> ms between
        /// requests; <paramref name="progressCallback"/> gets (bytes written, total bytes) after each request.
        /// </summary>
        void WriteFile(byte slaveAddress, ushort fileNumber, byte[] data, int delay, int? recordMaxSizeInBytes = null, Action<int, int> progressCallback = null);

        /// <summary>
        /// Function code 20 (read file record): reads <paramref name="numberOfRecords"/> blocks of
        /// <paramref name="recordLength"/> registers from record 0 on, or, when null, blocks until the slave answers
        /// "illegal data address" (the end of the file). <paramref name="progress"/> gets the bytes read so far.
        /// </summary>
        byte[] ReadFile(byte slaveAddress, ushort fileNumber, ushort recordLength, int? numberOfRecords, IProgress<int> progress, CancellationToken ct);
    }
}
