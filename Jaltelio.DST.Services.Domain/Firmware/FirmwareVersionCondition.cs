/*
 * Holds one firmware version condition as an element name, an integer value and a comparison
 * operator, built from a device element condition contract.
 */
using Jaltelio.DST.Framework.Contracts;
using Jaltelio.DST.Framework.Domain;

namespace Jaltelio.DST.Services.Domain.Firmware {
    public class FirmwareVersionCondition {
        public FirmwareVersionCondition(DeviceElementConditionContract conditionContract) {
        }

        public int Value { get; }
        public string Element { get; }
        public DeviceElementConditionOperator Operator { get; }
    }
}
