/*
 * Builds one element composition from its contract and fills only the part that matches its type:
 * the mappings, formatting, computation, callback or timestamp, leaving the others null. The
 * element base reads these parts to compute or write back the composed value, and
 * GetReferencedDeviceElementNames reports which other elements the composition depends on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jaltelio.DST.Framework.Contracts;

namespace Jaltelio.DST.Framework
{
    public class DeviceElementComposition
    {
        public DeviceElementComposition(DeviceElementCompositionContract contract)
        {
            Type = contract.Type;
            Fallback = contract.Fallback;
            switch (Type)
            {
                case DeviceElementCompositionType.Mapping:
                    // A missing mapping list becomes an empty array, so such a composition never
                    // matches and always yields its Fallback.
                    Mappings = contract.Mappings.OrEmpty()
                        .Select(m => new DeviceElementCompositionMapping(m))
                        .ToArray();
                    break;
                case DeviceElementCompositionType.Formatting:
                    Formatting = new DeviceElementCompositionFormatting(contract.Formatting);
                    break;
                case DeviceElementCompositionType.Computation:
                    Computation = new DeviceElementCompositionComputation(contract.Computation);
                    break;
                case DeviceElementCompositionType.Callback:
                    GetValueCallback = contract.GetValueCallback;
                    break;
                case DeviceElementCompositionType.Timestamp:
                    Timestamp = new DeviceElementCompositionTimestamp(contract.Timestamp);
                    break;
                default:
                    break;
            }
        }

        public DeviceElementCompositionType Type { get; }

        public object Fallback { get; }

        public DeviceElementCompositionMapping[] Mappings { get; }

        public DeviceElementCompositionFormatting Formatting { get; }

        public DeviceElementCompositionTimestamp Timestamp { get; }

        public DeviceElementCompositionComputation Computation { get; }

        public Func<object> GetValueCallback { get; }

        /// <summary>
        /// For mappings, each element's own name counts along with any names its mapped value
        /// refers to. Formatting, computation and timestamp compositions report the names their
        /// inputs refer to, while callbacks and unknown types report none. For example, a mapping
        /// whose elements A and B both refer to C gives A, B and C once each.
        /// </summary>
        public IEnumerable<string> GetReferencedDeviceElementNames()
        {
            switch (Type)
            {
                case DeviceElementCompositionType.Mapping:
                    return Mappings.SelectMany(m => m.Elements)
                        .SelectMany(e => new[] { e.Name }.Concat(e.Value.GetReferencedDeviceElementNames()))
                        .Distinct()
                        .ToArray();
                case DeviceElementCompositionType.Formatting:
                    return Formatting.Inputs.SelectMany(i => i.Value.GetReferencedDeviceElementNames())
                        .Distinct()
                        .ToArray();
                case DeviceElementCompositionType.Computation:
                    return Computation.Value.GetReferencedDeviceElementNames().ToArray();
                case DeviceElementCompositionType.Timestamp:
                    return Timestamp.Input.Value.GetReferencedDeviceElementNames().Distinct().ToArray();
                default:
                    return new string[0];
            }
        }
    }
}
