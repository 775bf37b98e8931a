/*
 * Tracks the state of one alarm on a device. Setup binds the alarm to a device and a definition
 * and looks up its status element once. UpdateAsync then checks an optional indicator element,
 * refreshes the status element from the device, and maps the element's integer value through the
 * product's alarm table to an AlarmCode. Every change of code goes through SetAlarmCodeAsync,
 * which skips repeats, sets Timestamp, writes an activated or inactivated event-log item and then
 * raises CurrentCodeChanged. Setup must run before anything else, because Name, UpdateAsync and
 * the logging all read Device and Definition.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

using Jaltelio.DST.Framework;
using Jaltelio.DST.Ioc;
using Jaltelio.DST.Logging;
using Jaltelio.DST.Utilities;

namespace Jaltelio.DST.Services.Domain
{
[Export]
public class Alarm : DisposableBase, IAlarm, ILoggable
{
	private bool isManuallyReset;
	/// <summary>
	/// Status element, looked up once in Setup. It is null when the device has no element with the
	/// definition's name, and then UpdateAsync stops before reading any code.
	/// </summary>
	private IDeviceElement element;

	[Import]
	private readonly IEventLogServices eventLogServices;

	/// <summary>
	/// A missing element is logged but nothing is thrown. The alarm can then still be cleared
	/// through its indicator, but it never gets a code from the device.
	/// </summary>
	public void Setup(IDevice device, AlarmDefinition definition)
	{
		Device = device;
		Definition = definition;

		element = Device.GetElement(definition.ElementName);
		if (element == null)
		{
			this.LogError($"Unable to find device element: \"{definition.ElementName}\" on device: {Device.GetLogString()}. This element is required by alarm: \"{Name}\".");
		}
	}

	public AlarmDefinition Definition { get; set; }

	public IDevice Device { get; private set; }

	public string Name => Definition.Name;

	public DateTime? Timestamp { get; private set; }

	public AlarmCode CurrentCode { get; private set; }

	public event EventHandler CurrentCodeChanged;

	public bool IsManuallyReset
	{
		get
		{
            return isManuallyReset;
		}
		set
		{
			// Writing the same value again does not raise IsManuallyResetChanged.
			if (isManuallyReset == value)
			{
				return;
			}

			isManuallyReset = value;
			IsManuallyResetChanged.Raise(this);
		}
	}

	public event EventHandler IsManuallyResetChanged;

	/// <summary>
	/// maxDelay is passed on to Device.UpdateElementsAsync, and null means one second.
	/// </summary>
	public async Task UpdateAsync(TimeSpan? maxDelay = null)
	{
        var indicator = Device.Product.GetAlarmIndicator(Definition.IndicatorName);
		// If the product has no indicator for this alarm, this gate is skipped and the status
		// element is read directly.
		if (indicator != null)
		{
			var indicatorElement = Device.GetElement(indicator.ElementName);
			if (indicatorElement == null)
			{
				this.LogError($"Unable to find device element: \"{indicator.ElementName}\" referenced by alarm indicator: \"{indicator.Name}\" on device: {Device.GetLogString()}.");
				return;
			}

			bool indicatorOn;
			if (!ConversionHelper.TryConvert(out indicatorOn, indicatorElement.CurrentValue))
			{
				this.LogError($"Unable to read indicator value from device element: \"{indicator.ElementName}\" referenced by alarm indicator: \"{indicator.Name}\" on device: {Device.GetLogString()}.");
				return;
			}

			if (!indicatorOn)
			{
				// The clear task is not awaited, so UpdateAsync can return before the inactivation
				// item is written and before CurrentCodeChanged is raised.
				_ = ClearAsync();
				return;
			}
		}

		if (element == null)
		{
			return;
		}

		// Only the status element is refreshed, and its CurrentValue is read straight after.
		await Device.UpdateElementsAsync(new[] { element.Name }, maxDelay ?? TimeSpan.FromSeconds(1.0), false);

		int code;
		if (!ConversionHelper.TryConvert(out code, element.CurrentValue))
		{
			this.LogError($"Unable to read alarm status from device element: \"{element.Name}\" on device: {Device.GetLogString()}. This element is used by alarm: \"{Name}\".");
			return;
		}

		// A status value of 0 means no alarm is active.
		if (code == 0)
		{
			await SetAlarmCodeAsync(null);
			return;
		}

		var alarmTable = Device.Product.GetAlarmTable(Definition.TableName);
		if (alarmTable == null)
		{
			this.LogError($"Unknown alarm table: \"{Definition.TableName}\" referenced by alarm: \"{Definition.Name}\" on device: {Device.GetLogString()}.");
			return;
		}

		var alarmCode = alarmTable.GetCode(code);
		// A code that is missing from the table is logged and then handled as no alarm, so a code
		// that was active before becomes inactive.
		if (alarmCode == null)
		{
			this.LogError($"Unknown alarm code: \"{code}\" in table: \"{Definition.TableName}\" referenced by alarm: \"{Definition.Name}\".");
			await SetAlarmCodeAsync(null);
			return;
		}

		// Codes marked Ignore clear the alarm just as a status of 0 does.
		if (alarmCode.Ignore)
		{
			await SetAlarmCodeAsync(null);
			return;
		}

		await SetAlarmCodeAsync(alarmCode);
	}

	public async Task ClearAsync()
	{
		await SetAlarmCodeAsync(null);
	}

	private async Task SetAlarmCodeAsync(AlarmCode code)
	{
		// Setting the same code again gives no log line, no event-log item and no event.
		if (CurrentCode == code)
		{
			return;
		}

		// The old code is kept so the inactivation item can name the code that ended.
		var oldCode = CurrentCode;
		CurrentCode = code;
		this.LogInfo($"Changing code on alarm: \"{Name}\" on device: {Device.GetLogString()} to: {CurrentCode?.Title ?? "None"}.");

		var timestamp = DateTime.UtcNow;
		// Timestamp is only set while a code is active and goes back to null on clear. The
		// event-log item still gets the time in both cases.
		Timestamp = CurrentCode == null ? null : timestamp;

		if (CurrentCode != null)
		{
			await this.eventLogServices.CreateItemAsync("alarm-activated", "TheAlarmWasActivated", timestamp, null, new
				AlarmEventLogItemTypeBase.Content
				{
					ElementValue = CurrentCode.Value,
					Code = CurrentCode.Code,
					Description = CurrentCode.Title
				}, Device.Id, null, Device.SiteId);
		}
		else
		{
			await this.eventLogServices.CreateItemAsync("alarm-inactivated", "TheAlarmWasInactivated", timestamp, null, new
				AlarmEventLogItemTypeBase.Content
				{
					ElementValue = 0,
					Code = oldCode?.Code,
					Description = oldCode?.Title
				}, Device.Id, null, Device.SiteId);
		}

		// This is raised only after the event-log call finishes. If that call throws, CurrentCode
		// has already changed but the event is not raised.
		CurrentCodeChanged.Raise(this);
	}
}
}
