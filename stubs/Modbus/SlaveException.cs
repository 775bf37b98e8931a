// Stand-in for the in-house Modbus library (namespace Modbus): the error a slave reports in an exception reply
// (function code | 0x80, exception code).
using System;

namespace Modbus
{
    public class SlaveException : Exception
    {
        public SlaveException(byte slaveAddress, byte functionCode, byte slaveExceptionCode)
            : base($"Modbus slave {slaveAddress} refused function code {functionCode} with exception code {slaveExceptionCode} ({Describe(slaveExceptionCode)}).")
        {
            this.SlaveAddress = slaveAddress;
            this.FunctionCode = functionCode;
            this.SlaveExceptionCode = slaveExceptionCode;
        }

        /// <summary>The function code of the refused request (without the 0x80 exception flag).</summary>
        public byte FunctionCode { get; }

        public byte SlaveAddress { get; }

        public byte SlaveExceptionCode { get; }

        private static string Describe(byte code)
        {
            switch (code)
            {
                case 1: return "illegal function";
                case 2: return "illegal data address";
                case 3: return "illegal data value";
                case 4: return "slave device failure";
                case 5: return "acknowledge";
                case 6: return "slave device busy";
                case 8: return "memory parity error";
                default: return "unknown exception";
            }
        }
    }
}
