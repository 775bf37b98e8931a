// Stand-in for a Modbus RTU device on a serial line: answers function codes 1-6 from the register maps of its units
// (slave IDs), with exception replies for unknown functions (1), addresses (2) and values (3). Frames with a wrong CRC
// and frames for other slave IDs get no reply, as on a real bus; IsAnswering = false makes the device fall silent.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Modbus.IO;

namespace ModbusDevice
{
    public sealed class ModbusRtuSlave : IDisposable
    {
        private const byte IllegalFunction = 1;
        private const byte IllegalDataAddress = 2;
        private const byte IllegalDataValue = 3;

        private readonly Dictionary<byte, ModbusRegisterMap> units = new Dictionary<byte, ModbusRegisterMap>();
        private readonly IStreamResource stream;
        private readonly Thread thread;
        private volatile bool stopped;

        /// <summary>Starts answering the requests that arrive on <paramref name="stream"/>.</summary>
        public ModbusRtuSlave(IStreamResource stream)
        {
            this.stream = stream ?? throw new ArgumentNullException(nameof(stream));
            this.thread = new Thread(this.Run) { IsBackground = true, Name = "Modbus RTU device" };
            this.thread.Start();
        }

        /// <summary>False: requests are still read, but no reply is sent (the master times out).</summary>
        public bool IsAnswering { get; set; } = true;

        /// <summary>Number of well-formed requests addressed to one of the units.</summary>
        public int RequestCount { get; private set; }

        /// <summary>The register map of a unit; the device answers the slave IDs added here. Lock the map to change it while the device runs.</summary>
        public ModbusRegisterMap AddUnit(byte slaveId)
        {
            lock (this.units)
            {
                if (!this.units.TryGetValue(slaveId, out var map))
                    this.units[slaveId] = map = new ModbusRegisterMap();

                return map;
            }
        }

        public void Dispose()
        {
            this.stopped = true;
            this.stream.Dispose();
            this.thread.Join(1000);
        }

        private void Run()
        {
            while (!this.stopped)
            {
                try
                {
                    var request = this.ReadRequest();
                    if (request == null)
                        continue;

                    var reply = this.Answer(request);
                    if (reply != null && this.IsAnswering)
                        this.stream.Write(reply, 0, reply.Length);
                }
                catch (TimeoutException)
                {
                    // A frame broke off: wait for the next one.
                }
                catch (IOException)
                {
                }
                catch (ObjectDisposedException)
                {
                    return;
                }
            }
        }

        /// <summary>Reads one request frame; null if its CRC is wrong.</summary>
        private byte[] ReadRequest()
        {
            var frame = new List<byte>();

            this.stream.ReadTimeout = -1;
            frame.AddRange(this.ReadExactly(1));

            // The rest of a frame follows without a pause.
            this.stream.ReadTimeout = 100;
            frame.AddRange(this.ReadExactly(1));

            if (frame[1] >= 1 && frame[1] <= 6)
            {
                frame.AddRange(this.ReadExactly(6));
            }
            else
            {
                // A function this device does not know: the frame ends with the first silence.
                var buffer = new byte[256];
                // The end of such a frame is found by a 20 ms read timeout, whereas the Modbus RTU
                // standard marks a frame's end by a silence of 3.5 character times.
                this.stream.ReadTimeout = 20;
                try
                {
                    while (true)
                    {
                        var n = this.stream.Read(buffer, 0, buffer.Length);
                        for (var i = 0; i < n; i++)
                            frame.Add(buffer[i]);
                    }
                }
                catch (TimeoutException)
                {
                }
            }

            var bytes = frame.ToArray();
            if (bytes.Length < 4 || Crc16(bytes, bytes.Length - 2) != (ushort)(bytes[bytes.Length - 2] | (bytes[bytes.Length - 1] << 8)))
                return null;

            return bytes;
        }

        private byte[] Answer(byte[] request)
        {
            var slaveId = request[0];
            var function = request[1];

            ModbusRegisterMap map;
            lock (this.units)
            {
                // A request for slave ID 0 is dropped unless unit 0 was added, and then it is
                // answered. On a Modbus bus, ID 0 is the broadcast address: every device carries
                // out its writes and none replies.
                if (!this.units.TryGetValue(slaveId, out map))
                    return null;
            }

            this.RequestCount++;

            // Only function codes 1 to 6 are served. Any other code, including the multiple-write
            // codes 15 and 16 defined by Modbus, gets the illegal-function exception reply.
            if (function < 1 || function > 6)
                return Exception(slaveId, function, IllegalFunction);

            var address = GetUShort(request, 2);
            var value = GetUShort(request, 4);

            lock (map)
            {
                switch (function)
                {
                    case 1:
                        return ReadBits(slaveId, function, map.Coils, address, value);

                    case 2:
                        return ReadBits(slaveId, function, map.DiscreteInputs, address, value);

                    case 3:
                        return ReadRegisters(slaveId, function, map.HoldingRegisters, address, value);

                    case 4:
                        return ReadRegisters(slaveId, function, map.InputRegisters, address, value);

                    case 5:
                        if (value != 0xFF00 && value != 0x0000)
                            return Exception(slaveId, function, IllegalDataValue);
                        if (!map.Coils.ContainsKey(address))
                            return Exception(slaveId, function, IllegalDataAddress);

                        map.Coils[address] = value == 0xFF00;
                        return Frame(slaveId, function, request, 2, 4);

                    default:
                        if (!map.HoldingRegisters.ContainsKey(address))
                            return Exception(slaveId, function, IllegalDataAddress);

                        map.HoldingRegisters[address] = value;
                        return Frame(slaveId, function, request, 2, 4);
                }
            }
        }

        private static byte[] ReadBits(byte slaveId, byte function, Dictionary<ushort, bool> table, ushort start, ushort count)
        {
            if (count < 1 || count > 2000)
                return Exception(slaveId, function, IllegalDataValue);

            var data = new byte[1 + (count + 7) / 8];
            data[0] = (byte)(data.Length - 1);
            for (var i = 0; i < count; i++)
            {
                if (start + i > ushort.MaxValue || !table.TryGetValue((ushort)(start + i), out var bit))
                    return Exception(slaveId, function, IllegalDataAddress);

                if (bit)
                    data[1 + i / 8] |= (byte)(1 << (i % 8));
            }

            return Frame(slaveId, function, data, 0, data.Length);
        }

        private static byte[] ReadRegisters(byte slaveId, byte function, Dictionary<ushort, ushort> table, ushort start, ushort count)
        {
            if (count < 1 || count > 125)
                return Exception(slaveId, function, IllegalDataValue);

            var data = new byte[1 + 2 * count];
            data[0] = (byte)(2 * count);
            for (var i = 0; i < count; i++)
            {
                if (start + i > ushort.MaxValue || !table.TryGetValue((ushort)(start + i), out var register))
                    return Exception(slaveId, function, IllegalDataAddress);

                data[1 + 2 * i] = (byte)(register >> 8);
                data[2 + 2 * i] = (byte)(register & 0xFF);
            }

            return Frame(slaveId, function, data, 0, data.Length);
        }

        private static byte[] Exception(byte slaveId, byte function, byte code)
        {
            return Frame(slaveId, (byte)(function | 0x80), new[] { code }, 0, 1);
        }

        private static byte[] Frame(byte slaveId, byte function, byte[] data, int offset, int count)
        {
            var frame = new byte[count + 4];
            frame[0] = slaveId;
            frame[1] = function;
            Array.Copy(data, offset, frame, 2, count);
            var crc = Crc16(frame, frame.Length - 2);
            frame[frame.Length - 2] = (byte)(crc & 0xFF);
            frame[frame.Length - 1] = (byte)(crc >> 8);
            return frame;
        }

        private byte[] ReadExactly(int count)
        {
            var buffer = new byte[count];
            var read = 0;
            while (read < count)
                read += this.stream.Read(buffer, read, count - read);

            return buffer;
        }

        private static ushort GetUShort(byte[] buffer, int index)
        {
            return (ushort)((buffer[index] << 8) | buffer[index + 1]);
        }

        // CRC-16/MODBUS (initial value 0xFFFF, reflected polynomial 0xA001), computed here on its own.
        private static ushort Crc16(byte[] data, int count)
        {
            var crc = 0xFFFF;
            for (var i = 0; i < count; i++)
            {
                crc ^= data[i];
                for (var bit = 0; bit < 8; bit++)
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xA001 : crc >> 1;
            }

            return (ushort)crc;
        }
    }
}
