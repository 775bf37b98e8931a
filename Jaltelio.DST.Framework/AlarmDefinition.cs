/*
 * Immutable alarm definition that copies its own name and the names of its element, code table,
 * indicator and resetter from a contract; it keeps names only, not links to those objects.
 */
using Jaltelio.DST.Framework.Contracts;

namespace Jaltelio.DST.Framework
{
    public class AlarmDefinition
    {
        public AlarmDefinition(AlarmDefinitionContract contract)
        {
            Name = contract.Name;
            ElementName = contract.Element;
            TableName = contract.Table;
            IndicatorName = contract.Indicator;
            ResetterName = contract.Resetter;
        }

        public string Name { get; }

        public string ElementName { get; }

        public string TableName { get; }

        public string IndicatorName { get; }

        public string ResetterName { get; }
    }
}
