/*
 * Presents a device element as a two-state Auto/Off switch, with an optional speed reading turned
 * into RPM. OnSetupAsync resolves the elements, the typed Auto and Off values and the event lists;
 * OnReadyAsync then polls through UpdateValueFromDeviceAsync, which maps the element's value to
 * the status and refreshes speed and factor. Setting Status runs OnStatusChanged, which writes the
 * matching value and raises the configured events. The shared statusRequestTimestamp blocks new
 * requests and lets polling hold back a contrary reading until the device confirms or
 * postChangeUpdateDelay runs out.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Jaltelio.DST.Automation;
using Jaltelio.DST.Framework;
using Jaltelio.DST.Framework.Activities;
using Jaltelio.DST.Framework.Activities.ViewModels;
using Jaltelio.DST.Framework.Contracts;
using Jaltelio.DST.Ioc;
using Jaltelio.DST.Scheduling;
using Jaltelio.DST.Utilities;

namespace Jaltelio.DST.Activities.OnOff.ViewModels
{
	[Export]
	public class AutoOffActivityViewModel : ActivityViewModel<AutoOffActivityViewModel.Parameters>
	{
		public class Parameters
		{
			public TimeSpan? UpdateInterval { get; set; }
			public string ElementName { get; set; }
			public object AutoValue { get; set; }
			public object OffValue { get; set; }
			public JToken[] AutoEvents { get; set; }
			public JToken[] OffEvents { get; set; }
			public string SpeedElementName { get; set; }
			public string HzToRpmElementName { get; set; }
			public double? HzToRpm { get; set; }
			public TimeSpan? PostChangeUpdateDelay { get; set; }
		}

		[Export(typeof(IActivityDefinition), LifeStyle = ComponentLifeStyle.Singleton)]
		private class Definition : ActivityDefinitionBase<AutoOffActivityViewModel, Parameters>
		{
			public override string Id => "auto-off";
			public override string TitleStringId => "OnOff";

			public override string HelpContext => Id;
			public override string HelpContent => "Activities/" + Id + ".hlp";
		}

		//================================================================================================================

		public event EventHandler Updated;

		//================================================================================================================

		[Import(required: true)]
		private readonly ISchedulingServices schedulingServices = null;

		private IDeviceElement deviceElement = null;
		private IDeviceElement speedElement = null;
		private IDeviceElement hzToRpmElement = null;
		private object autoValue = null;
		private object offValue = null;
		private DeviceEvent[] autoEvents = null;
		private DeviceEvent[] offEvents = null;

		private bool isButtonsAvailable = true;
		private bool status = false;
		/// <summary>
		/// Set when a status change is requested and cleared only when a polled reading is
		/// accepted; while set, CanChangeStatus is false and contrary readings are held back.
		/// </summary>
		private DateTime? statusRequestTimestamp = null;
		private double speed = 0;
		/// <summary>
		/// Multiplier from speed to RPM; stays 1 unless configured or read from an element, and a
		/// read value near zero is replaced by 1.
		/// </summary>
		private double hzToRpm = 1;
		private TimeSpan postChangeUpdateDelay;

		//================================================================================================================

		public TimeSpan UpdateInterval { get; private set; }
		public bool IsButtonsAvailable { get => isButtonsAvailable; set => SetPropertyBackingField(ref isButtonsAvailable, value); }
		public bool CanChangeStatus => Device.CheckConnectionState() && deviceElement != null && !statusRequestTimestamp.HasValue;

		[Automated]
		public bool InvertedStatus => !Status;

		[Automated]
		public double Speed => speed;

		[Automated]
		public bool Status { get => status; set => SetPropertyBackingField(ref status, value, OnStatusChanged); }

		/// <summary>
		/// Uses the absolute speed, so speed -25 with hzToRpm 60 gives 1500; a disconnected device
		/// or a speed near zero gives 0.
		/// </summary>
		[Automated]
		public double RPM
		{
			get
			{
				if(!Device.CheckConnectionState()) { return 0; }
				if(speed.IsAlmostZero()) { return 0; }
				return Math.Abs(speed) * hzToRpm;
			}
		}

		/// <summary>
		/// Without a speed element the status alone decides; with one, the speed must also be above
		/// zero.
		/// </summary>
		[Automated]
		public bool IsRunning => status && Device.CheckConnectionState() && (speedElement == null || speed > 0);

		//================================================================================================================

		protected override async Task OnSetupAsync(Parameters parameters)
		{
			await base.OnSetupAsync(parameters);

			UpdateInterval = parameters.UpdateInterval ?? TimeSpan.FromSeconds(1);
			postChangeUpdateDelay = parameters.PostChangeUpdateDelay ?? TimeSpan.FromSeconds(3);

			// Without the main element setup stops here, leaving everything else unset; polling
			// then returns at once and CanChangeStatus stays false.
			deviceElement = Device.GetElement(parameters.ElementName);
			if(deviceElement == null)
			{
				this.LogError("Unable to find device element: \"" + parameters.ElementName + "\" on device: \"" + Device.Name + "\" (" + Device.Id + ").");
				return;
			}

			if(parameters.SpeedElementName != null) { speedElement = Device.GetElement(parameters.SpeedElementName); }
			if(parameters.HzToRpmElementName != null) { hzToRpmElement = Device.GetElement(parameters.HzToRpmElementName); }
			// The fixed factor applies only when no factor element was found, including when a
			// name was given but did not resolve.
			if(hzToRpmElement == null) { hzToRpm = parameters.HzToRpm ?? 1; }

			// Defaults are typed to the element: Auto becomes 0, 0d or false and Off becomes 1, 1d
			// or true. For any other value type both values stay null.
			switch(deviceElement.ValueType)
			{
				case DeviceElementValueType.Integer:
					autoValue = parameters.AutoValue ?? 0;
					offValue = parameters.OffValue ?? 1;
					break;

				case DeviceElementValueType.Real:
					autoValue = parameters.AutoValue ?? 0d;
					offValue = parameters.OffValue ?? 1d;
					break;

				case DeviceElementValueType.Boolean:
					autoValue = parameters.AutoValue ?? false;
					offValue = parameters.OffValue ?? true;
					break;
			}

			autoEvents = parameters.AutoEvents.OrEmpty().Select(c => new DeviceEvent(DeviceEventContract.FromJToken(c))).ToArray();
			offEvents = parameters.OffEvents.OrEmpty().Select(c => new DeviceEvent(DeviceEventContract.FromJToken(c))).ToArray();
		}

		protected override async Task OnReadyAsync()
		{
			await base.OnReadyAsync();
			// Polls every UpdateInterval in idle mode, handing the scheduler a check on IsDisposed
			// along with the callback.
			schedulingServices.Schedule(UpdateInterval, SchedulationMode.RunWhenIdle, UpdateValueFromDeviceAsync, () => IsDisposed);
			UpdateValueFromDeviceAsync();
		}

		protected override void OnDisconnected()
		{
			base.OnDisconnected();
			// Goes through the Status setter, so OnStatusChanged may run: it stamps a new request
			// and raises the Off events, writing to the device only if the connection check
			// passes.
			Status = false;
			Updated.Raise(this);
		}

		private async void UpdateValueFromDeviceAsync()
		{
			if(!IsActive) { return; }
			if(deviceElement == null) { return; }

			if(!Device.CheckConnectionState())
			{
				speed = 0;
				return;
			}

			var elementNames = new List<string>() { deviceElement.Name };
			if(speedElement?.Name != null) { elementNames.Add(speedElement.Name); }
			if(hzToRpmElement?.Name != null) { elementNames.Add(hzToRpmElement.Name); }

			await Device.UpdateElementsAsync(elementNames, TimeSpan.FromMilliseconds(200));
			bool? newStatus = null;
			// Auto is checked first, so if both values are equal the reading counts as Auto; a
			// reading matching neither is logged and leaves the status unchanged.
			if(autoValue.SafeEquals(deviceElement.CurrentValue))
			{
				newStatus = true;
			}
			else if(offValue.SafeEquals(deviceElement.CurrentValue))
			{
				newStatus = false;
			}
			else
			{
				this.LogError($"The current value: {deviceElement.CurrentValue} on device element: \"{deviceElement.Name}\" on device: \"{Device.Name}\" ({Device.Id}) doesn't match neither the AUTO value: {autoValue} nor the OFF value: {offValue}.");
			}

			if(newStatus != null && ShouldAcceptNewStatusValue((bool)newStatus))
			{
				// Writes the field, not the property, so a polled value never triggers
				// OnStatusChanged and is never written back to the device.
				status = (bool)newStatus;
				statusRequestTimestamp = null;
			}

			if(speedElement != null) { speed = ConversionHelper.ConvertWithFallback(speedElement.CurrentValue, 0d); }
			if(hzToRpmElement != null)
			{
				hzToRpm = ConversionHelper.ConvertWithFallback(hzToRpmElement.CurrentValue, 1d);
				if(hzToRpm.IsAlmostZero()) { hzToRpm = 1; }
			}

			Device.IsRunning = IsRunning;

			// Update elements
			NotifyPropertyChanged(nameof(Status));
			NotifyPropertyChanged(nameof(IsRunning));
			NotifyPropertyChanged(nameof(Speed));
			NotifyPropertyChanged(nameof(CanChangeStatus));

			Updated.Raise(this);
		}

		/// <summary>
		/// Example with the default 3 s delay: a change requested at time t, then a reading of the
		/// old value at t+1 s is rejected; a matching value, or any reading after t+3 s, is
		/// accepted.
		/// </summary>
		private bool ShouldAcceptNewStatusValue(bool newStatus)
		{
			// If no status change was requested, accept all updates
			if(!statusRequestTimestamp.HasValue) { return true; }

			// If the new value matches the existing status, accept it and release the request block
			if(this.status == newStatus) { return true; }

			// If the grace period has ended, accept the new status and release the request block
			if(DateTime.UtcNow - statusRequestTimestamp.Value > postChangeUpdateDelay) { return true; }

			// Otherwise reject the new status
			return false;
		}

		/// <summary>
		/// The timestamp is stamped first so CanChangeStatus turns false and polling honours the
		/// grace period while the write and the events are awaited.
		/// </summary>
		private async void OnStatusChanged()
		{
			statusRequestTimestamp = DateTime.UtcNow;
			if(Device.CheckConnectionState())
			{
				// Writing is skipped when disconnected, but the request stays stamped and the
				// events below are still raised.
				deviceElement.EditedValue = Status ? autoValue : offValue;
				await Device.SubmitEditedValuesAsync();
			}

			Updated.Raise(this);

			var events = status ? autoEvents : offEvents;
			foreach(var @event in events)
			{
				await Device.RaiseEventAsync(@event.EventName, @event.Target);
			}

			// Sent only after every event has been awaited; the value stays false until a poll
			// accepts a reading.
			NotifyPropertyChanged(nameof(CanChangeStatus));
		}
	}
}
