// Stand-in for the in-house Modbus library (namespace Modbus.IO): the byte stream a Modbus master talks over.
// Read waits at most ReadTimeout milliseconds (-1: no limit) for data and then throws TimeoutException.
using System;

namespace Modbus.IO
{
    public interface IStreamResource : IDisposable
    {
        int ReadTimeout { get; set; }

        int WriteTimeout { get; set; }

        void DiscardInBuffer();

        int Read(byte[] buffer, int offset, int count);

        void Write(byte[] buffer, int offset, int count);
    }
}
