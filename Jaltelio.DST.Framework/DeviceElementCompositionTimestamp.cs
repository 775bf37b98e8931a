/*
 * Holds a timestamp composition's output format, baseline and millisecond input. When the contract
 * gives no baseline, the Unix epoch 1970-01-01 is used, with an unspecified DateTime kind.
 */
using System;
using Jaltelio.DST.Framework.Contracts;

namespace Jaltelio.DST.Framework
{
    public class DeviceElementCompositionTimestamp
    {
        public DeviceElementCompositionTimestamp(DeviceElementCompositionTimestampContract contract)
        {
            Format = contract.Format;
            this.BaseLine = contract.BaseLine ?? new DateTime(1970, 1, 1);
            Input = new DeviceElementCompositionInput(contract.Input);
        }

        public string Format { get; }

        public DateTime BaseLine { get; }

        public DeviceElementCompositionInput Input { get; }
    }
}
