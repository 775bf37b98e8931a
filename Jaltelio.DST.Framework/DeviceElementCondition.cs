/*
 * Builds a condition tree from a contract. Each node compares a left and a right property with an
 * operator, has a condition type and a target, and holds child conditions built recursively. Two
 * helpers walk the whole tree to collect the element names and right-hand values it refers to.
 */
using System.Collections.Generic;
using System.Linq;
using Jaltelio.DST.Framework.Contracts;
using Jaltelio.DST.Framework.Domain;
using Jaltelio.DST.Utilities;

namespace Jaltelio.DST.Framework
{
    public class DeviceElementCondition
    {
        public DeviceElementCondition(DeviceElementConditionContract contract)
        {
            Target = contract.Target;
            // A missing type, like a missing operator, falls back to its enum's default member.
            ConditionType = contract.ConditionType.GetValueOrDefault();
            // Shorthand form: without an explicit left operand the node references the element
            // named by Element, and without a right operand Value becomes a constant, so Element X
            // with Value 5 compares X with 5.
            LeftOperand = new DeviceElementProperty(contract.Left ?? new DeviceElementPropertyContract
            {
                Type = DeviceElementPropertyType.Reference,
                Element = contract.Element
            });
            RightOperand = new DeviceElementProperty(contract.Right ?? new DeviceElementPropertyContract
            {
                Type = DeviceElementPropertyType.Constant,
                Value = contract.Value
            });
            Operator = contract.Operator.GetValueOrDefault();
            Conditions = contract.Conditions
                .OrEmpty()
                .Select(c => new DeviceElementCondition(c))
                .ToArray();
        }

        public string Target { get; }

        public DeviceElementConditionType ConditionType { get; }

        public DeviceElementProperty LeftOperand { get; }

        public DeviceElementProperty RightOperand { get; }

        public DeviceElementConditionOperator Operator { get; }

        public DeviceElementCondition[] Conditions { get; }

        /// <summary>
        /// Unions the names from both operands of this node and of every nested node, so each name
        /// appears once.
        /// </summary>
        public IEnumerable<string> GetReferencedDeviceElementNames()
        {
            var referencedDeviceElementNames = new HashSet<string>();
            referencedDeviceElementNames.AddRange(this.LeftOperand.GetReferencedDeviceElementNames());
            referencedDeviceElementNames.AddRange(this.RightOperand.GetReferencedDeviceElementNames());
            foreach (var condition in Conditions)
            {
                referencedDeviceElementNames.AddRange(condition.GetReferencedDeviceElementNames());
            }
            return referencedDeviceElementNames;
        }

        /// <summary>
        /// Only right operands contribute, across the whole tree, and duplicates collapse by object
        /// equality.
        /// </summary>
        public IEnumerable<object> GetReferencedDeviceElementValues()
        {
            var referencedValues = new HashSet<object>();
            referencedValues.AddRange(this.RightOperand.GetReferencedDeviceElementValues());
            foreach (var condition in Conditions)
            {
                referencedValues.AddRange(condition.GetReferencedDeviceElementValues());
            }
            return referencedValues;
        }
    }
}
