/*
 * Describes a named operation invoked by a sequence step. The parameters are kept as the
 * contract's JObject without parsing, alongside whether the operation is required.
 */
using Newtonsoft.Json.Linq;
using Jaltelio.DST.Framework.Contracts;

namespace Jaltelio.DST.Framework
{
    public class DeviceSequenceOperationInvocation
    {
        public DeviceSequenceOperationInvocation(DeviceSequenceOperationInvocationContract contract)
        {
            Name = contract.Name;
            Parameters = contract.Parameters;
            IsRequired = contract.Required;
        }

        public string Name { get; }
        public JObject Parameters { get; }
        public bool IsRequired { get; }
    }
}
