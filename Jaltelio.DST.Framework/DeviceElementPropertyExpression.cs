/*
 * Holds the operator and operands of a calculation property. Each operand contract becomes a
 * DeviceElementProperty, so operands can themselves be calculations or lookups.
 */
using System.Linq;
using Jaltelio.DST.Framework.Contracts;

namespace Jaltelio.DST.Framework
{
    public class DeviceElementPropertyExpression
    {
        public DeviceElementPropertyExpression(DeviceElementPropertyExpressionContract contract)
        {
            Operator = contract.Operator;
            Operands = contract.Operands.OrEmpty().Select(c => new DeviceElementProperty(c)).ToArray();
        }

        public DeviceElementPropertyExpressionOperator Operator { get; }
        public DeviceElementProperty[] Operands { get; }
    }
}
