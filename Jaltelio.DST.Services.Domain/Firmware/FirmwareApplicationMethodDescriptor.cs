/*
 * Describes how firmware is applied. It holds the method and the typed parameters parsed from the
 * contract's JSON for the two CCI methods, and it returns the method again as the value that
 * automation comparisons read.
 */
using Jaltelio.DST.Framework.Firmware;
using Jaltelio.DST.Automation;
using Newtonsoft.Json.Linq;

namespace Jaltelio.DST.Services.Domain.Firmware
{
	public class FirmwareApplicationMethodDescriptor : IFirmwareApplicationMethodDescriptor, IAutomationComparisonValueAccessor
	{
		public FirmwareApplicationMethodDescriptor(FirmwareApplicationMethodDescriptorContract contract)
		{
			Method = contract.Method;

			// Parameters stays null when the contract has none or when the method has no case
			// below; both CCI methods parse the same Modbus parameter contract.
			if (contract.Parameters != null)
			{
				switch (Method)
				{
					case FirmwareApplicationMethod.CCI:
					case FirmwareApplicationMethod.Pareo_CCI:
						{
							FirmwareApplicationMethodModbusParametersContract modbusContract = ((JToken)contract.Parameters).ToObject<FirmwareApplicationMethodModbusParametersContract>();

							Parameters = new FirmwareApplicationMethodCCIParameters(modbusContract);

							break;
						}
				}
			}
		}

		public FirmwareApplicationMethod Method { get; }
		public object Parameters { get; }
		object IAutomationComparisonValueAccessor.Value => Method;
	}
}
