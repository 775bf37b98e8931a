/*
 * Records which firmware a device used and when. The device is bound at construction, while the
 * timestamp and firmware id are filled in by Setup or from a contract and written back out with
 * ToContract.
 */
namespace Jaltelio.DST.Services.Domain
{
	using Jaltelio.DST.Framework;
	using Jaltelio.DST.Framework.Contracts;
	using System;

	public class DeviceFirmwareUsage : IDeviceFirmwareUsage
	{
		public DeviceFirmwareUsage(IDevice device)
		{
			Device = device;
		}

		public IDevice Device { get; }

		public DateTime Timestamp { get; private set; }
		public string FirmwareId { get; private set; }

		internal void Setup(DateTime timestamp, string firmwareId)
		{
			Timestamp = timestamp;
			FirmwareId = firmwareId;
		}
		/// <summary>
		/// Goes through Setup so that both ways of filling set the same fields.
		/// </summary>
		internal void Load(DeviceFirmwareUsageContract contract)
		{
			Setup(contract.Timestamp, contract.FirmwareId);
		}
		internal DeviceFirmwareUsageContract ToContract()
		{
			return new DeviceFirmwareUsageContract()
			{
				Timestamp = Timestamp,
				FirmwareId = FirmwareId,
			};
		}
	}
}
