/*
 * Represents one recording session of a device. Create starts it live, with the live flag taken
 * from isOnline. Load rebuilds it from a stored DeviceSessionContract and always marks it as not
 * live. Complete ends the session: it sets EndTime in UTC and saves the current value of each
 * recorded element by name. ToContract reads EndTime.Value, so it throws while EndTime is null,
 * which is the case after Create until Complete runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Jaltelio.DST.Framework;
using Jaltelio.DST.Framework.Contracts;
using Jaltelio.DST.Build;
using Jaltelio.DST.Ioc;

namespace Jaltelio.DST.Services.Domain
{
[Export]
public class DeviceSession : ModelBase, IDeviceSession
{
	/// <summary>
	/// Filled only by Complete and keyed by element name, so a later Complete overwrites the
	/// earlier entries.
	/// </summary>
	private readonly Dictionary<string, object> lastRecordedValues = new Dictionary<string, object>();

	public Device Device { get; private set; }
	IDevice IDeviceSession.Device => Device;

	public string Name { get; set; }

	public string Comment { get; set; }

	public DateTime StartTime { get; private set; }

	public DateTime? EndTime { get; private set; }

	public bool IsLive { get; private set; }

	public void Create(string id, Device device, DateTime startTime, bool isOnline)
	{
		Create(id);

		Device = device;
		StartTime = startTime;
		IsLive = isOnline;
	}

	public void Load(DeviceSessionContract contract, Device device)
	{
		ReadFromContract(contract);

		Device = device;
		StartTime = contract.StartTime;
		EndTime = contract.EndTime;
		Name = contract.Name;
		Comment = contract.Comment;
		IsLive = false;
	}

	public DeviceSessionInfo GetInfo()
	{
		return new DeviceSessionInfo(Id, Name, Comment, StartTime, EndTime, IsLive);
	}

	public DeviceSessionContract ToContract()
	{
		return new DeviceSessionContract
		{
			Id = Id, Name = Name, Comment = Comment, StartTime = StartTime, EndTime = EndTime.Value
		};
	}

	public void Complete()
	{
		IsLive = false;
		EndTime = DateTime.UtcNow;
		// Only elements whose definition has IsRecorded set are saved, which matches the elements
		// that record values.
		foreach (var element in Device.Elements.Where(e => e.Definition.IsRecorded))
		{
			lastRecordedValues[element.Name] = element.CurrentValue;
		}
	}
}
}
