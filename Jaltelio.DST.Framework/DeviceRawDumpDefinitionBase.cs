/*
 * Holds the title, name and protocol common to raw dump definitions, copied from the contract.
 */
namespace Jaltelio.DST.Framework
{
    using Jaltelio.DST.Framework.Contracts;
    using Jaltelio.DST.Framework.Domain.Connectivity;

    public class DeviceRawDumpDefinitionBase : IDeviceRawDumpDefinition
    {
        /// <summary>
        /// Protected, so only derived definitions such as the Modbus one are constructed from a
        /// contract.
        /// </summary>
        protected DeviceRawDumpDefinitionBase(DeviceRawDumpDefinitionContract contract)
        {
            this.Title = contract.Title;
            this.Name = contract.Name;
            this.Protocol = contract.Protocol;
        }

        public string Title { get; }
        public string Name { get; }
        public ProtocolType Protocol { get; }
    }
}
