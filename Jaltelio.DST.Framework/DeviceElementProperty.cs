/*
 * Models a value tree for a device element, where Type selects the form: a constant Value, a
 * Reference to another element by name, a Calculation over operand properties, or a Lookup that
 * maps an Input through ranged cases to outputs with an optional Default. The constructor builds
 * the whole tree recursively from the contract, through DeviceElementPropertyExpression and
 * DeviceElementPropertyLookupCase. The two Get methods walk that tree depth-first: one collects
 * referenced element names, the other constant values, each into a set that drops repeats.
 */
using System.Collections.Generic;
using System.Linq;
using Jaltelio.DST.Framework.Contracts;

namespace Jaltelio.DST.Framework
{
    public class DeviceElementProperty
    {
        public DeviceElementProperty(DeviceElementPropertyContract contract)
        {
            Type = contract.Type;
            Value = contract.Value;
            Element = contract.Element;

            if (contract.Expression != null)
            {
                Expression = new DeviceElementPropertyExpression(contract.Expression);
            }

            if (contract.Input != null)
            {
                Input = new DeviceElementProperty(contract.Input);
            }

            // Unlike Expression, Input and Default, which are null-checked and stay null when
            // absent, LookupCases is built from the contract's cases on every construction.
            LookupCases = contract.Cases.OrEmpty().Select(c => new DeviceElementPropertyLookupCase(c)).ToArray();

            if (contract.Default != null)
            {
                Default = new DeviceElementProperty(contract.Default);
            }
        }

        public DeviceElementPropertyType Type { get; }
        public object Value { get; }
        public string Element { get; }
        public DeviceElementPropertyExpression Expression { get; }
        public DeviceElementProperty Input { get; }
        public DeviceElementPropertyLookupCase[] LookupCases { get; }
        public DeviceElementProperty Default { get; }

        /// <summary>
        /// Gets a list of all referenced device elements.
        /// </summary>
        public IEnumerable<string> GetReferencedDeviceElementNames()
        {
            // The HashSet drops repeats, so an element referenced by several operands or cases is
            // listed once, in no set order. For example, a calculation over references A, A and B
            // yields A and B.
            var elementNames = new HashSet<string>();
            switch (Type)
            {
                // Constants reference no element. Any Type not matched below also yields an empty
                // result.
                case DeviceElementPropertyType.Constant:
                    break;

                case DeviceElementPropertyType.Reference:
                    elementNames.Add(Element);
                    break;

                case DeviceElementPropertyType.Calculation:

                    // Each operand is itself a property, so nested calculations and lookups are
                    // searched recursively.
                    foreach (var o in Expression.Operands)
                    {
                        elementNames.AddRange(o.GetReferencedDeviceElementNames());
                    }

                    break;

                case DeviceElementPropertyType.Lookup:

                    // Names are gathered from the input, from each case's bounds and output, and
                    // from the default, skipping any part that is null.
                    if (Input != null)
                    {
                        elementNames.AddRange(Input.GetReferencedDeviceElementNames());
                    }

                    foreach (var c in LookupCases)
                    {
                        if (c.Min != null)
                        {
                            elementNames.AddRange(c.Min.GetReferencedDeviceElementNames());
                        }

                        if (c.Max != null)
                        {
                            elementNames.AddRange(c.Max.GetReferencedDeviceElementNames());
                        }

                        if (c.Output != null)
                        {
                            elementNames.AddRange(c.Output.GetReferencedDeviceElementNames());
                        }
                    }

                    if (Default != null)
                    {
                        elementNames.AddRange(Default.GetReferencedDeviceElementNames());
                    }

                    break;
            }

            // ToArray copies the set, so callers get a snapshot that later changes to it cannot
            // affect.
            return elementNames.WhereNotNull().ToArray();
    }

        public IEnumerable<object> GetReferencedDeviceElementValues()
        {
            // Only constant Values are collected, so a Reference contributes nothing here, unlike
            // in the name walk. The set's default equality decides repeats: two constants boxed as
            // int 5 collapse to one, but int 5 and double 5.0 stay separate.
            var referencedValues = new HashSet<object>();
            switch (Type)
            {
                case DeviceElementPropertyType.Constant:
                    referencedValues.Add(Value);
                    break;

                case DeviceElementPropertyType.Calculation:

                    foreach (var o in Expression.Operands)
                    {
                        referencedValues.AddRange(o.GetReferencedDeviceElementValues());
                    }

                    break;

                case DeviceElementPropertyType.Lookup:

                    if (Input != null)
                    {
                        referencedValues.AddRange(Input.GetReferencedDeviceElementValues());
                    }

                    foreach (var c in LookupCases)
                    {
                        if (c.Min != null)
                        {
                            referencedValues.AddRange(c.Min.GetReferencedDeviceElementValues());
                        }

                        if (c.Max != null)
                        {
                            referencedValues.AddRange(c.Max.GetReferencedDeviceElementValues());
                        }

                        if (c.Output != null)
                        {
                            referencedValues.AddRange(c.Output.GetReferencedDeviceElementValues());
                        }
                    }

                    if (Default != null)
                    {
                        referencedValues.AddRange(Default.GetReferencedDeviceElementValues());
                    }

                    break;
            }

            return referencedValues.WhereNotNull().ToArray();
        }

        public override string ToString()
        {
            // Produces text such as "Constant: 3", "Reference: Speed" or "Calculation: ?". A null
            // constant prints as "null".
            var result = $"{Type}: ";
            switch (Type)
            {
                case DeviceElementPropertyType.Constant:

                    result += Value?.ToString() ?? "null";
                    break;

                case DeviceElementPropertyType.Reference:

                    result += Element;
                    break;

                default:

                    result += "?";
                    break;
            }

            return result;
        }
    }
}
