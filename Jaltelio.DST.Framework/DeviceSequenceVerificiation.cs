/*
 * Describes a named check within a sequence step: the conditions to evaluate, built from the
 * contract, and the error message tied to the check.
 */
using System.Linq;
using Jaltelio.DST.Framework.Contracts;
using Jaltelio.DST.Framework.Firmware;

namespace Jaltelio.DST.Framework
{
    public class DeviceSequenceVerificiation
    {
        public DeviceSequenceVerificiation(DeviceSequenceVerificiationContract contract)
        {
            Name = contract.Name;
            ErrorMessage = contract.ErrorMessage;
            Conditions = contract.Conditions.OrEmpty().Select(c => new DeviceElementCondition(c)).ToArray();
        }

        public string Name { get; }
        public string ErrorMessage { get; }
        public DeviceElementCondition[] Conditions { get; }
    }
}
