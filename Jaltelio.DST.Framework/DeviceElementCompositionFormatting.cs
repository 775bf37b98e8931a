/*
 * Holds a composite format string and its ordered inputs; a missing input list becomes empty, and
 * input i is resolved into placeholder {i} of Format.
 */
using System.Linq;
using Jaltelio.DST.Framework.Contracts;

namespace Jaltelio.DST.Framework
{
    public class DeviceElementCompositionFormatting
    {
        public DeviceElementCompositionFormatting(DeviceElementCompositionFormattingContract contract)
        {
            Format = contract.Format;
            Inputs = contract.Inputs.OrEmpty()
                .Select(c => new DeviceElementCompositionInput(c))
                .ToArray();
        }

        public string Format { get; }

        public DeviceElementCompositionInput[] Inputs { get; }
    }
}
