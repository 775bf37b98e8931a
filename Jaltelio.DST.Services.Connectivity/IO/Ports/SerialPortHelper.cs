/*
 * Lists the machine's serial ports, sorted and without duplicates, and remembers the last list
 * seen so that a later check can tell whether ports were added or removed. Both public list
 * methods replace that shared list under one lock.
 */
namespace Jaltelio.DST.IO.Ports
{
    using System.Collections.Generic;
    using System.IO.Ports;
    using System.Linq;
    using Jaltelio.DST.Forms;

    public static class SerialPortHelper
    {
        private static readonly object syncRoot = new object();
        private static string[] knownPortNames = new string[0];

        public static IEnumerable<string> GetPortNames()
        {
            return SerialPort.GetPortNames().Distinct().OrderBy(n => n).ToArray();
        }

        public static SelectableOption<string>[] GetSelectableSerialPorts()
        {
            var portNames = GetPortNames().ToArray();
            lock (syncRoot)
            {
                knownPortNames = portNames;
            }

            return portNames.Select(p => new SelectableOption<string>(p, p)).ToArray();
        }

        /// <summary>
        /// Indicates whether the serial ports differ from the ones seen at the previous call.
        /// </summary>
        public static bool NewPortsDetected()
        {
            var portNames = GetPortNames().ToArray();
            lock (syncRoot)
            {
                // The lists are compared in order, which is stable because both are sorted. The
                // first check compares against an empty list, so it reports a change whenever any
                // port exists.
                var isChanged = !portNames.SequenceEqual(knownPortNames);
                knownPortNames = portNames;
                return isChanged;
            }
        }
    }
}
