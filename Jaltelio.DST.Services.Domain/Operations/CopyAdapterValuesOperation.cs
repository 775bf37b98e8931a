/*
 * Device operation "copy-adapter-values" that reads named elements from the device's adapter
 * device and copies their current values into elements of the device itself. Source values are
 * refreshed first, then each copied value is staged as an edit on the target and all edits are
 * submitted in one call. Missing elements are skipped with a warning, and any failure resets the
 * staged edits before the exception is rethrown.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Jaltelio.DST.Framework;
using Jaltelio.DST.Ioc;
using Jaltelio.DST.Logging;

namespace Jaltelio.DST.Services.Domain.Operations {
    [Export]
    public class CopyAdapterValuesOperation : DeviceOperationBase<CopyAdapterValuesOperation.Parameters>, ILoggable {

        protected override async Task OnInvokeAsync(Parameters parameters) {
            // Without an adapter there is no source, so the operation fails before touching any
            // element.
            if (Device.AdapterDevice == null)
                throw new DeviceOperationFailedException(this, "No adapter device available.");

            var targetDevice = Device;
            var sourceDevice = Device.AdapterDevice;

            try {
                var sourceElementNames = (from e in parameters.Elements select e.Source).ToArray();

                // Refreshes all source elements in one request, so the values copied below are
                // read fresh from the device.
                await sourceDevice.UpdateElementsAsync(sourceElementNames, TimeSpan.Zero, OverrideExclusiveMode);

                foreach (var element in parameters.Elements) {
                    var source = sourceDevice.GetElement(element.Source);

                    // A missing source or target skips only that pair; the others are still
                    // copied.
                    if (source == null)
                    {
                        this.LogWarning("Unable to find source element: \"" + element.Source + " on device: " + sourceDevice.GetLogString() + ".");
                        continue;
                    }

                    var target = targetDevice.GetElement(element.Target);

                    if (target == null)
                    {
                        this.LogWarning("Unable to find target element: \"" + element.Target + " on device: " + targetDevice.GetLogString() + ".");
                        continue;
                    }

                    var value = source.CurrentValue;
                    // Only staged here; nothing reaches the target device until
                    // SubmitEditedValuesAsync.
                    target.EditedValue = value;

                    this.LogWarning($"Copying value: {value} from element:  \"{element.Source} on device: {sourceDevice.GetLogString()} to \"{element.Target} on device: {targetDevice.GetLogString()}.");
                }

                await targetDevice.SubmitEditedValuesAsync(OverrideExclusiveMode);
            }
            catch {
                // Discards edits staged during this run so a failed copy does not leave
                // half-applied values pending; the bare throw keeps the original exception.
                targetDevice.ResetEditedValues();
                throw;
            }
        }

        public class Parameters {
            public Element[] Elements { get; set; }

            public class Element {
                public string Source { get; set; }
                public string Target { get; set; }
            }
        }

        [Export(typeof(IDeviceOperationFactory))]
        public class Factory : FactoryBase<CopyAdapterValuesOperation> {
            public override string OperationName => "copy-adapter-values";
        }
    }
}
