/*
 * Evaluates a device element property definition to a value. A definition is a constant, a
 * reference to another element, an arithmetic calculation, or a range lookup. Calculations and
 * lookups are trees of nested definitions. Each child definition is resolved by a new resolver
 * that shares the same reference callback, so recursion follows the nesting of the definition.
 * Every malformed definition surfaces as a DeviceElementPropertyResolveException.
 */
namespace Jaltelio.DST.Framework
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using Jaltelio.DST.Utilities;

    public class DeviceElementPropertyResolver
    {
        private readonly DeviceElementProperty property;
        /// <summary>
        /// Maps an element name to its current value; it is passed unchanged to every child
        /// resolver.
        /// </summary>
        private readonly Func<string, object> referenceResolver;

        public DeviceElementPropertyResolver(DeviceElementProperty property, Func<string, object> referenceResolver)
        {
            this.property = property;
            this.referenceResolver = referenceResolver;
        }

        /// <summary>
        /// Dispatches on the property's Type, and any value outside the four handled kinds throws.
        /// </summary>
        public object GetValue()
        {
            switch (this.property.Type)
            {
                case DeviceElementPropertyType.Constant:
                    return this.GetConstantValue();

                case DeviceElementPropertyType.Reference:
                    return this.GetReferenceValue();

                case DeviceElementPropertyType.Calculation:
                    return this.GetCalculationValue();

                case DeviceElementPropertyType.Lookup:
                    return this.GetLookupValue();

                default:
                    throw new DeviceElementPropertyResolveException(string.Format("Undefined property type: '{0}'.", this.property.Type));
            }
        }

        private object GetConstantValue()
        {
            return this.property.Value;
        }

        /// <summary>
        /// A blank or whitespace Element name is rejected before the callback runs.
        /// </summary>
        private object GetReferenceValue()
        {
            if (string.IsNullOrWhiteSpace(this.property.Element))
            {
                throw new DeviceElementPropertyResolveException("Property of type 'Reference' has no element specified.");
            }

            return this.referenceResolver(this.property.Element);
        }

        private object GetCalculationValue()
        {
            var expression = this.property.Expression;

            if (expression == null)
            {
                throw new DeviceElementPropertyResolveException("Property of type 'Calculation' has no expression specified.");
            }

            // A null Operands array fails the null-propagated comparison, so both a missing array
            // and a single operand are rejected here.
            if (!(expression.Operands?.Length >= 2))
            {
                throw new DeviceElementPropertyResolveException("Property of type 'Calculation' does not have enough operands specified.");
            }

            // Arithmetic is done on doubles, so dividing by zero gives infinity or NaN instead of
            // throwing.
            Func<double, double, double> calculate = null;

            switch (expression.Operator)
            {
                case DeviceElementPropertyExpressionOperator.Add:
                    calculate = (a, b) => a + b;
                    break;

                case DeviceElementPropertyExpressionOperator.Subtract:
                    calculate = (a, b) => a - b;
                    break;

                case DeviceElementPropertyExpressionOperator.Multiply:
                    calculate = (a, b) => a * b;
                    break;

                case DeviceElementPropertyExpressionOperator.Divide:
                    calculate = (a, b) => a / b;
                    break;

                case DeviceElementPropertyExpressionOperator.Modulo:
                    calculate = (a, b) => a % b;
                    break;

                default:
                    throw new DeviceElementPropertyResolveException(string.Format("Undefined expression operator '{0}'.", expression.Operator));
            }

            // Resolves one operand recursively and converts it to double, rejecting a null
            // definition, a null result, or a value that cannot be converted.
            double ResolveOperand(int index)
            {
                var operand = expression.Operands[index];

                if (operand == null)
                {
                    throw new DeviceElementPropertyResolveException(string.Format("Operand: {0} ({1}) is not properly defined.", index, operand));
                }

                var value = this.ResolveChildProperty(operand);

                if (value == null)
                {
                    throw new DeviceElementPropertyResolveException(string.Format("Operand: {0} ({1}) is null.", index, operand));
                }

                if (!ConversionHelper.TryConvert(out double result, value))
                {
                    throw new DeviceElementPropertyResolveException(string.Format("Operand: {0} ({1}) has invalid type: {2}.", index, operand, value.GetType()));
                }

                return result;
            }

            // Folds the operands left to right; for example, Subtract over 10, 3 and 2 gives (10 -
            // 3) - 2 = 5, and Divide over 100, 5 and 2 gives 10.
            var current = ResolveOperand(0);

            for (var i = 1; i < expression.Operands.Length; i++)
            {
                var next = ResolveOperand(i);
                
                current = calculate(current, next);
            }

            return current;
        }

        private object GetLookupValue()
        {
            var input = this.property.Input;

            if (input == null)
            {
                throw new DeviceElementPropertyResolveException("Property of type 'Lookup' has no input specified.");
            }

            // The input must convert to a number, because the cases are matched by numeric
            // comparison.
            var resolvedInput = this.ResolveChildPropertyAsDouble(input);

            if (resolvedInput == null)
            {
                throw new DeviceElementPropertyResolveException(string.Format("Property of type 'Lookup' has an input that is not a number: {0}.", input));
            }

            // Resolves each case's bounds and orders the cases from the narrowest range to the
            // widest. A case with a missing bound, or with a bound that does not convert to a
            // number, has a null width, so it sorts last as double.MaxValue. OrderBy is stable, so
            // cases of equal width keep the order in which they were declared.
            var preparedCases = this.property.LookupCases
                .OrEmpty()
                .Select(c => (@case: c, min: c.Min != null ? this.ResolveChildPropertyAsDouble(c.Min) : null, max: c.Max != null ? this.ResolveChildPropertyAsDouble(c.Max) : null))
                .OrderBy(i => i.max - i.min ?? double.MaxValue)
                .ToArray();

            // The first case whose bounds admit the input wins; for example, with cases [0, 100]
            // and [10, 20] and an input of 15, the narrower case [10, 20] is tested first and is
            // chosen.
            foreach (var c in preparedCases)
            {
                if (c.min != null)
                {
                    // Inclusive bounds accept equality and exclusive bounds reject it; for
                    // example, an input of 10 matches min 10 only when IsMinInclusive is set.
                    if (c.@case.IsMinInclusive)
                    {
                        if (resolvedInput < c.min)
                        {
                            continue;
                        }
                    }
                    else
                    {
                        if (resolvedInput <= c.min)
                        {
                            continue;
                        }
                    }
                }

                if (c.max != null)
                {
                    if (c.@case.IsMaxInclusive)
                    {
                        if (resolvedInput > c.max)
                        {
                            continue;
                        }
                    }
                    else
                    {
                        if (resolvedInput >= c.max)
                        {
                            continue;
                        }
                    }
                }

                // A matching case that has no output throws instead of falling through to later
                // cases or to the default.
                if (c.@case.Output == null)
                {
                    throw new DeviceElementPropertyResolveException("Property of type 'Lookup' has a case with no output specified.");
                }

                return this.ResolveChildProperty(c.@case.Output);
            }

            // The default applies only when no case matched, and it is required.
            if (this.property.Default == null)
            {
                throw new DeviceElementPropertyResolveException("Property of type 'Lookup' has no default case specified.");
            }

            return this.ResolveChildProperty(this.property.Default);
        }

        /// <summary>
        /// A fresh resolver per child keeps this instance tied to its own property while sharing
        /// the reference callback.
        /// </summary>
        private object ResolveChildProperty(DeviceElementProperty childPropertyDefinition)
        {
            var resolver = new DeviceElementPropertyResolver(childPropertyDefinition, this.referenceResolver);
            return resolver.GetValue();
        }

        [SuppressMessage("ReSharper", "CA1031")]
        private double? ResolveChildPropertyAsDouble(DeviceElementProperty childPropertyDefinition)
        {
            var value = this.ResolveChildProperty(childPropertyDefinition);

            if (!ConversionHelper.TryConvert(out double result, value))
            {
                return null;
            }

            return result;
        }
    }
}
