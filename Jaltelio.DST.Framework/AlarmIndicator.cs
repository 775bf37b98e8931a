/*
 * Immutable pair of an indicator name and the name of its device element, copied from a contract.
 */
using Jaltelio.DST.Framework.Contracts;

namespace Jaltelio.DST.Framework
{
    public class AlarmIndicator
    {
        public AlarmIndicator(AlarmIndicatorContract contract)
        {
            Name = contract.Name;
            ElementName = contract.Element;
        }

        public string Name { get; }

        public string ElementName { get; }
    }
}
