/*
 * Builds a sequence for a product from its contract: an id, the steps, the conditions and an
 * exclusive-mode override flag. Each step receives a back-reference to this sequence.
 */
using System.Linq;
using Jaltelio.DST.Framework.Contracts;

namespace Jaltelio.DST.Framework
{
    public class DeviceSequenceDefinition
    {
        public DeviceSequenceDefinition(IProduct product, DeviceSequenceDefinitionContract contract)
        {
            Product = product;
            Id = contract.Id;
            // This instance is passed to each step before the constructor finishes. A step
            // constructor may store the reference but would see Conditions and
            // OverrideExclusiveMode not yet set.
            Steps = contract.Steps.OrEmpty().Select(c => new DeviceSequenceStepDefinition(this, c)).ToArray();
            Conditions = contract.Conditions.OrEmpty().Select(c => new DeviceElementCondition(c)).ToArray();
            OverrideExclusiveMode = contract.OverrideExclusiveMode;
        }

        public IProduct Product { get; }
        public string Id { get; }
        public DeviceElementCondition[] Conditions { get; }
        public DeviceSequenceStepDefinition[] Steps { get; }
        public bool OverrideExclusiveMode { get; }
    }
}
