// Stand-in for the in-house Modbus library (namespace Modbus.Device): a Modbus RTU master. Each request is framed as
// [slave][function][data][CRC-16 low][CRC-16 high], written to the stream resource, and its reply read back and
// checked, one request at a time. Exception replies become SlaveException; a silent slave gives TimeoutException.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Modbus.IO;

namespace Modbus.Device
{
    public class ModbusSerialMaster : IModbusMaster
    {
        private const byte ReadCoilsFunction = 1;
        private const byte ReadInputsFunction = 2;
        private const byte ReadHoldingRegistersFunction = 3;
        private const byte ReadInputRegistersFunction = 4;
        private const byte WriteSingleCoilFunction = 5;
        private const byte WriteSingleRegisterFunction = 6;
        private const byte ReadFileRecordFunction = 20;
        private const byte WriteFileRecordFunction = 21;
        private const byte FileRecordReferenceType = 6;
        private const byte IllegalDataAddress = 2;

        // A PDU holds at most 253 bytes: this leaves 244 data bytes in a write-file-record request
        // and 248 in a read-file-record reply.
        private const int MaxWriteRecordBytes = 244;
        private const int MaxReadRecordRegisters = 124;

        private readonly object transactionLock = new object();
        private readonly IStreamResource transport;
        private bool disposed;

        private ModbusSerialMaster(IStreamResource transport)
        {
            this.transport = transport ?? throw new ArgumentNullException(nameof(transport));
        }

        public static ModbusSerialMaster CreateRtu(IStreamResource streamResource)
        {
            return new ModbusSerialMaster(streamResource);
        }

        public Task<bool[]> ReadCoilsAsync(byte slaveAddress, ushort startAddress, ushort numberOfPoints, CancellationToken ct)
        {
            return Task.Run(() => this.ReadBits(ReadCoilsFunction, slaveAddress, startAddress, numberOfPoints), ct);
        }

        public Task<bool[]> ReadInputsAsync(byte slaveAddress, ushort startAddress, ushort numberOfPoints, CancellationToken ct)
        {
            return Task.Run(() => this.ReadBits(ReadInputsFunction, slaveAddress, startAddress, numberOfPoints), ct);
        }

        public Task<ushort[]> ReadHoldingRegistersAsync(byte slaveAddress, ushort startAddress, ushort numberOfPoints, CancellationToken ct)
        {
            return Task.Run(() => this.ReadRegisters(ReadHoldingRegistersFunction, slaveAddress, startAddress, numberOfPoints), ct);
        }

        public Task<ushort[]> ReadInputRegistersAsync(byte slaveAddress, ushort startAddress, ushort numberOfPoints, CancellationToken ct)
        {
            return Task.Run(() => this.ReadRegisters(ReadInputRegistersFunction, slaveAddress, startAddress, numberOfPoints), ct);
        }

        public void WriteSingleCoil(byte slaveAddress, ushort coilAddress, bool value)
        {
            this.WriteSingle(WriteSingleCoilFunction, slaveAddress, coilAddress, value ? (ushort)0xFF00 : (ushort)0x0000);
        }

        public void WriteSingleRegister(byte slaveAddress, ushort registerAddress, ushort value)
        {
            this.WriteSingle(WriteSingleRegisterFunction, slaveAddress, registerAddress, value);
        }

        public void WriteFile(byte slaveAddress, ushort fileNumber, byte[] data, int delay, int? recordMaxSizeInBytes = null, Action<int, int> progressCallback = null)
        {
            if (data == null)
                throw new ArgumentNullException(nameof(data));

            // Records are 16-bit registers: a request carries an even number of bytes.
            var requestBytes = Math.Min(recordMaxSizeInBytes ?? MaxWriteRecordBytes, MaxWriteRecordBytes) & ~1;
            if (requestBytes <= 0)
                throw new ArgumentOutOfRangeException(nameof(recordMaxSizeInBytes), "A file record request must carry at least 2 bytes.");

            for (var offset = 0; offset < data.Length; offset += requestBytes)
            {
                var length = Math.Min(requestBytes, data.Length - offset);
                var registers = (length + 1) / 2;
                var recordNumber = offset / 2;
                if (recordNumber > 0x270F)
                    throw new ArgumentException("The data does not fit in a Modbus file (10000 records).", nameof(data));

                var request = new byte[9 + 2 * registers];
                request[0] = WriteFileRecordFunction;
                request[1] = (byte)(7 + 2 * registers);
                request[2] = FileRecordReferenceType;
                PutUShort(request, 3, fileNumber);
                PutUShort(request, 5, (ushort)recordNumber);
                PutUShort(request, 7, (ushort)registers);
                Array.Copy(data, offset, request, 9, length);

                var reply = this.Transact(slaveAddress, request);
                if (!reply.SequenceEqual(request))
                    throw new IOException("The write file record reply does not echo the request.");

                progressCallback?.Invoke(offset + length, data.Length);

                if (delay > 0 && offset + length < data.Length)
                    Thread.Sleep(delay);
            }
        }

        public byte[] ReadFile(byte slaveAddress, ushort fileNumber, ushort recordLength, int? numberOfRecords, IProgress<int> progress, CancellationToken ct)
        {
            if (recordLength == 0 || recordLength > MaxReadRecordRegisters)
                throw new ArgumentOutOfRangeException(nameof(recordLength), $"A file record request reads 1 to {MaxReadRecordRegisters} registers.");

            var content = new List<byte>();
            for (var index = 0; numberOfRecords == null || index < numberOfRecords; index++)
            {
                ct.ThrowIfCancellationRequested();

                var recordNumber = index * recordLength;
                if (recordNumber > 0x270F)
                    break;

                var request = new byte[9];
                request[0] = ReadFileRecordFunction;
                request[1] = 7;
                request[2] = FileRecordReferenceType;
                PutUShort(request, 3, fileNumber);
                PutUShort(request, 5, (ushort)recordNumber);
                PutUShort(request, 7, recordLength);

                byte[] reply;
                try
                {
                    reply = this.Transact(slaveAddress, request);
                }
                catch (SlaveException e) when (numberOfRecords == null && index > 0 && e.SlaveExceptionCode == IllegalDataAddress)
                {
                    break;
                }

                // fc, response length, sub-response length, reference type, data
                var dataLength = 2 * recordLength;
                if (reply.Length != 4 + dataLength || reply[1] != 2 + dataLength || reply[2] != 1 + dataLength || reply[3] != FileRecordReferenceType)
                    throw new IOException("The read file record reply does not match the request.");

                content.AddRange(reply.Skip(4));
                progress?.Report(content.Count);
            }

            return content.ToArray();
        }

        public void Dispose()
        {
            lock (this.transactionLock)
            {
                if (this.disposed)
                    return;

                this.disposed = true;
                this.transport.Dispose();
            }
        }

        private bool[] ReadBits(byte function, byte slaveAddress, ushort startAddress, ushort numberOfPoints)
        {
            CheckCount(numberOfPoints, 2000);

            var reply = this.Transact(slaveAddress, CreateRequest(function, startAddress, numberOfPoints));

            var byteCount = (numberOfPoints + 7) / 8;
            if (reply.Length != 2 + byteCount || reply[1] != byteCount)
                throw new IOException($"Expected {byteCount} data bytes in the reply, got {reply.Length - 2}.");

            var values = new bool[numberOfPoints];
            for (var i = 0; i < numberOfPoints; i++)
                values[i] = (reply[2 + i / 8] & (1 << (i % 8))) != 0;

            return values;
        }

        private ushort[] ReadRegisters(byte function, byte slaveAddress, ushort startAddress, ushort numberOfPoints)
        {
            CheckCount(numberOfPoints, 125);

            var reply = this.Transact(slaveAddress, CreateRequest(function, startAddress, numberOfPoints));

            var byteCount = 2 * numberOfPoints;
            if (reply.Length != 2 + byteCount || reply[1] != byteCount)
                throw new IOException($"Expected {byteCount} data bytes in the reply, got {reply.Length - 2}.");

            var values = new ushort[numberOfPoints];
            for (var i = 0; i < numberOfPoints; i++)
                values[i] = (ushort)((reply[2 + 2 * i] << 8) | reply[3 + 2 * i]);

            return values;
        }

        private void WriteSingle(byte function, byte slaveAddress, ushort address, ushort value)
        {
            var request = CreateRequest(function, address, value);
            var reply = this.Transact(slaveAddress, request);
            if (!reply.SequenceEqual(request))
                throw new IOException("The write reply does not echo the request.");
        }

        /// <summary>Sends a request PDU to a slave and returns the reply PDU (function code first).</summary>
        private byte[] Transact(byte slaveAddress, byte[] request)
        {
            lock (this.transactionLock)
            {
                if (this.disposed)
                    throw new ObjectDisposedException(nameof(ModbusSerialMaster));

                var frame = new byte[request.Length + 3];
                frame[0] = slaveAddress;
                Array.Copy(request, 0, frame, 1, request.Length);
                var crc = Crc16(frame, 0, frame.Length - 2);
                frame[frame.Length - 2] = (byte)(crc & 0xFF);
                frame[frame.Length - 1] = (byte)(crc >> 8);

                this.transport.DiscardInBuffer();
                this.transport.Write(frame, 0, frame.Length);

                var reply = this.ReadReply();

                var replyCrc = (ushort)(reply[reply.Length - 2] | (reply[reply.Length - 1] << 8));
                if (replyCrc != Crc16(reply, 0, reply.Length - 2))
                    throw new IOException("The reply has a wrong CRC.");
                if (reply[0] != slaveAddress)
                    throw new IOException($"Expected a reply from slave {slaveAddress}, got one from slave {reply[0]}.");
                if ((reply[1] & 0x7F) != request[0])
                    throw new IOException($"Expected a reply to function code {request[0]}, got function code {reply[1] & 0x7F}.");
                if ((reply[1] & 0x80) != 0)
                    throw new SlaveException(slaveAddress, request[0], reply[2]);

                var pdu = new byte[reply.Length - 3];
                Array.Copy(reply, 1, pdu, 0, pdu.Length);
                return pdu;
            }
        }

        /// <summary>Reads one whole reply frame, its length told by the function code (and the byte count).</summary>
        private byte[] ReadReply()
        {
            var frame = new List<byte>(this.ReadExactly(2));
            var function = frame[1];

            if ((function & 0x80) != 0)
            {
                frame.AddRange(this.ReadExactly(1));
            }
            else
            {
                switch (function)
                {
                    case ReadCoilsFunction:
                    case ReadInputsFunction:
                    case ReadHoldingRegistersFunction:
                    case ReadInputRegistersFunction:
                    case ReadFileRecordFunction:
                    case WriteFileRecordFunction:
                        var count = this.ReadExactly(1);
                        frame.AddRange(count);
                        frame.AddRange(this.ReadExactly(count[0]));
                        break;

                    case WriteSingleCoilFunction:
                    case WriteSingleRegisterFunction:
                        frame.AddRange(this.ReadExactly(4));
                        break;

                    default:
                        throw new IOException($"Unexpected function code {function} in the reply.");
                }
            }

            frame.AddRange(this.ReadExactly(2));
            return frame.ToArray();
        }

        private byte[] ReadExactly(int count)
        {
            var buffer = new byte[count];
            var read = 0;
            while (read < count)
            {
                var n = this.transport.Read(buffer, read, count - read);
                if (n <= 0)
                    throw new IOException("The Modbus stream was closed.");

                read += n;
            }

            return buffer;
        }

        private static byte[] CreateRequest(byte function, ushort address, ushort value)
        {
            var request = new byte[5];
            request[0] = function;
            PutUShort(request, 1, address);
            PutUShort(request, 3, value);
            return request;
        }

        private static void PutUShort(byte[] buffer, int index, ushort value)
        {
            buffer[index] = (byte)(value >> 8);
            buffer[index + 1] = (byte)(value & 0xFF);
        }

        private static void CheckCount(ushort numberOfPoints, int max)
        {
            if (numberOfPoints == 0 || numberOfPoints > max)
                throw new ArgumentOutOfRangeException(nameof(numberOfPoints), $"A request reads 1 to {max} points.");
        }

        /// <summary>CRC-16/MODBUS: initial value 0xFFFF, reflected polynomial 0xA001.</summary>
        private static ushort Crc16(byte[] data, int offset, int count)
        {
            ushort crc = 0xFFFF;
            for (var i = offset; i < offset + count; i++)
            {
                crc ^= data[i];
                for (var bit = 0; bit < 8; bit++)
                    crc = (crc & 1) != 0 ? (ushort)((crc >> 1) ^ 0xA001) : (ushort)(crc >> 1);
            }

            return crc;
        }
    }
}
