// Stand-in for a serial line (a cable between a Modbus master and a device): two connected in-memory ends, what one
// end writes the other reads. Used where no serial port exists (Mono cannot open a pseudo-terminal as a SerialPort).
using System;
using System.Collections.Generic;
using System.Threading;
using Modbus.IO;

namespace ModbusDevice
{
    public sealed class InMemoryStreamResource : IStreamResource
    {
        private readonly Queue<byte> received = new Queue<byte>();
        private InMemoryStreamResource peer;
        private bool disposed;

        private InMemoryStreamResource()
        {
        }

        /// <summary>Creates the two ends of one line: give one to the master and the other to the device.</summary>
        public static void CreatePair(out InMemoryStreamResource masterEnd, out InMemoryStreamResource deviceEnd)
        {
            masterEnd = new InMemoryStreamResource();
            deviceEnd = new InMemoryStreamResource();
            masterEnd.peer = deviceEnd;
            deviceEnd.peer = masterEnd;
        }

        /// <summary>Milliseconds Read waits for data before TimeoutException; -1 waits until data comes or this end is disposed.</summary>
        public int ReadTimeout { get; set; } = 1000;

        public int WriteTimeout { get; set; } = -1;

        public void DiscardInBuffer()
        {
            lock (this.received)
                this.received.Clear();
        }

        public int Read(byte[] buffer, int offset, int count)
        {
            lock (this.received)
            {
                var deadline = DateTime.UtcNow.AddMilliseconds(Math.Max(0, this.ReadTimeout));
                while (this.received.Count == 0)
                {
                    if (this.disposed)
                        throw new ObjectDisposedException(nameof(InMemoryStreamResource));

                    if (this.ReadTimeout < 0)
                    {
                        Monitor.Wait(this.received);
                        continue;
                    }

                    var remaining = (int)(deadline - DateTime.UtcNow).TotalMilliseconds;
                    if (remaining <= 0)
                        throw new TimeoutException("The operation has timed out.");

                    Monitor.Wait(this.received, remaining);
                }

                var n = 0;
                while (n < count && this.received.Count > 0)
                    buffer[offset + n++] = this.received.Dequeue();

                return n;
            }
        }

        public void Write(byte[] buffer, int offset, int count)
        {
            if (this.disposed)
                throw new ObjectDisposedException(nameof(InMemoryStreamResource));

            var target = this.peer;
            lock (target.received)
            {
                if (target.disposed)
                    return; // Nobody listens at the other end: the bytes are lost, as on an open line.

                for (var i = 0; i < count; i++)
                    target.received.Enqueue(buffer[offset + i]);

                Monitor.PulseAll(target.received);
            }
        }

        public void Dispose()
        {
            lock (this.received)
            {
                this.disposed = true;
                Monitor.PulseAll(this.received);
            }
        }
    }
}
