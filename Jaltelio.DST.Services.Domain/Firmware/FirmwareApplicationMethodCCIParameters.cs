/*
 * Holds the Modbus firmware application method parameters. The constructor copies each of the ten
 * values from FirmwareApplicationMethodModbusParametersContract, so the object no longer depends
 * on the contract afterwards. A null contract makes the constructor throw NullReferenceException.
 */
namespace Jaltelio.DST.Services.Domain.Firmware
{
	public class FirmwareApplicationMethodCCIParameters
	{
        public FirmwareApplicationMethodCCIParameters(FirmwareApplicationMethodModbusParametersContract contract)
		{
            ModbusId = contract.ModbusId;
            FileIndex = contract.FileIndex;
            Delay = contract.Delay;
            RecordLength = contract.RecordLength;
            TriggerResetElementName = contract.TriggerResetElementName;
            ResetStatusElementName = contract.ResetStatusElementName;
            TriggerUpgradeElementName = contract.TriggerUpgradeElementName;
            UpgradeStatusElementName = contract.UpgradeStatusElementName;
            SWVersionMajorElementName = contract.SWVersionMajorElementName;
            SWVersionMinorElementName = contract.SWVersionMinorElementName;
        }

        public byte? ModbusId { get; }
        public ushort FileIndex { get; }
        public int? Delay { get; }
        public byte? RecordLength { get; }
        public string TriggerResetElementName { get; }
        public string ResetStatusElementName { get; }
        public string TriggerUpgradeElementName { get; }
        public string UpgradeStatusElementName { get; }
        /// <summary>
        /// Unlike the other properties, the two software version element names have setters and can
        /// be replaced after construction.
        /// </summary>
        public string SWVersionMajorElementName { get; set; }
        public string SWVersionMinorElementName { get; set; }
	}
}
